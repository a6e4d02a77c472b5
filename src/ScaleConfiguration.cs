/*
 * Holds one scale's settings as raw device codes and moves them between the device's hexadecimal
 * text and typed properties. AssignValueToProperty parses a hex string into the property chosen by
 * a ScaleParameter. GetValueFromProperty turns that property back into hex text of a fixed width.
 * Every assignment goes through a property setter, which raises PropertyChanged only when the
 * value really changes, so bound WPF views follow both device reads and user edits. GetBauds,
 * SetBauds, GetDurationModeSold and GetMinimumWeight turn the codes into readable values, and
 * Clone copies the fields without raising notifications.
 */
namespace VALTARA
{
    using System;
    using System.ComponentModel;

    public class ScaleConfiguration : INotifyPropertyChanged
    {
        /// <summary>
        /// The int fields store codes, not physical values: for example baudRate 1 means 9600
        /// through GetBauds, and capacity is an index read by GetMinimumWeight.
        /// </summary>
        int decimalPoint;
        int capacity;
        int model;
        int currencyPosition;
        int baudRate;
        int currencyScale;
        int cellGain;
        int initialZero;
        int keyZero;
        int currencyRounding;
        int beepWhenSelling;
        int clearAfterSell;
        int modeSold;
        int cellSampleRate;
        /// <summary>
        /// Stored as text exactly as received, with no hex parsing, unlike every other field.
        /// </summary>
        string macAdress;
        /// <summary>
        /// A long rather than an int, because eight hex digits such as "FFFFFFFF" give 4294967295,
        /// which is beyond int.MaxValue.
        /// </summary>
        long ipAdress;
        int divsZFollow;
        int timeZeroFollow;
        int divsStability;
        int specIndicOffOn;

        /// <summary>
        /// The fields not listed here (divsZFollow, timeZeroFollow, divsStability, specIndicOffOn)
        /// also start at 0 by default, and macAdress starts as null.
        /// </summary>
        public ScaleConfiguration()
        {
            decimalPoint = 0;
            capacity = 0;
            currencyScale = 0;
            model = 0;
            cellGain = 0;
            initialZero = 0;
            keyZero = 0;
            currencyRounding = 0;
            beepWhenSelling = 0;
            clearAfterSell = 0;
            modeSold = 0;
            cellSampleRate = 0;
            ipAdress = 0;
            baudRate = 0;
            currencyPosition = 0;
        }

        /// <summary>
        /// Every property follows the same pattern: the setter compares before it assigns, so
        /// writing the current value again is silent and raises no PropertyChanged event.
        /// </summary>
        public int DecimalPoint
        {
            get { return decimalPoint; }
            set
            {
                if (decimalPoint != value)
                {
                    decimalPoint = value;
                    SendPropertyChanged("DecimalPoint");
                }
            }
        }

        public int CurrencyRounding
        {
            get { return currencyRounding; }
            set
            {
                if (currencyRounding != value)
                {
                    currencyRounding = value;
                    SendPropertyChanged("CurrencyRounding");
                }
            }
        }
        public int CurrencyScale
        {
            get { return currencyScale; }
            set
            {
                if (currencyScale != value)
                {
                    currencyScale = value;
                    SendPropertyChanged("CurrencyScale");
                }
            }
        }
        public int CurrencyPosition
        {
            get { return currencyPosition; }
            set
            {
                if (currencyPosition != value)
                {
                    currencyPosition = value;
                    SendPropertyChanged("CurrencyPosition");
                }
            }
        }
        /// <summary>
        /// Holds an index from 0 to 5, not a bit rate; GetBauds and SetBauds convert between the
        /// index and the rate text.
        /// </summary>
        public int BaudRate
        {
            get { return baudRate; }
            set
            {
                if (baudRate != value)
                {
                    baudRate = value;
                    SendPropertyChanged("BaudRate");
                }
            }
        }
        public int BeepWhenSelling
        {
            get { return beepWhenSelling; }
            set
            {
                if (beepWhenSelling != value)
                {
                    beepWhenSelling = value;
                    SendPropertyChanged("BeepWhenSelling");
                }
            }
        }
        public int ClearAfterSell
        {
            get { return clearAfterSell; }
            set
            {
                if (clearAfterSell != value)
                {
                    clearAfterSell = value;
                    SendPropertyChanged("ClearAfterSell");
                }
            }
        }
        /// <summary>
        /// A code from 1 to 3 that GetDurationModeSold turns into a duration; any other code gives
        /// 0 there.
        /// </summary>
        public int ModeSold
        {
            get { return modeSold; }
            set
            {
                if (modeSold != value)
                {
                    modeSold = value;
                    SendPropertyChanged("ModeSold");
                }
            }
        }

        /// <summary>
        /// PropertyChanged reports the name "IPAdress" with this exact spelling, so binding paths
        /// must use it.
        /// </summary>
        public long IPAdress
        {
            get { return ipAdress; }
            set
            {
                if (ipAdress != value)
                {
                    ipAdress = value;
                    SendPropertyChanged("IPAdress");
                }
            }
        }
        public int CellGain
        {
            get { return cellGain; }
            set
            {
                if (cellGain != value)
                {
                    cellGain = value;
                    SendPropertyChanged("CellGain");
                }
            }
        }
        public int CellSampleRate
        {
            get { return cellSampleRate; }
            set
            {
                if (cellSampleRate != value)
                {
                    cellSampleRate = value;
                    SendPropertyChanged("CellSampleRate");
                }
            }
        }
        /// <summary>
        /// Filled from ScaleParameter.CapacityIndex in AssignValueToProperty, so it holds an index
        /// into the table in GetMinimumWeight.
        /// </summary>
        public int Capacity
        {
            get { return capacity; }
            set
            {
                if (capacity != value)
                {
                    capacity = value;
                    SendPropertyChanged("Capacity");
                }
            }
        }
        public int Model
        {
            get { return model; }
            set
            {
                if (model != value)
                {
                    model = value;
                    SendPropertyChanged("Model");
                }
            }
        }
        public int InitialZero
        {
            get { return initialZero; }
            set
            {
                if (initialZero != value)
                {
                    initialZero = value;
                    SendPropertyChanged("InitialZero");
                }
            }
        }
        public int KeyZero
        {
            get { return keyZero; }
            set
            {
                if (keyZero != value)
                {
                    keyZero = value;
                    SendPropertyChanged("KeyZero");
                }
            }
        }
        public int DivsZFollow
        {
            get { return divsZFollow; }
            set
            {
                if (divsZFollow != value)
                {
                    divsZFollow = value;
                    SendPropertyChanged("DivsZFollow");
                }
            }
        }
        public int TimeZeroFollow
        {
            get { return timeZeroFollow; }
            set
            {
                if (timeZeroFollow != value)
                {
                    timeZeroFollow = value;
                    SendPropertyChanged("TimeZeroFollow");
                }
            }
        }
        public int DivsStability
        {
            get { return divsStability; }
            set
            {
                if (divsStability != value)
                {
                    divsStability = value;
                    SendPropertyChanged("DivsStability");
                }
            }
        }
        public int SpecIndicOffOn
        {
            get { return specIndicOffOn; }
            set
            {
                if (specIndicOffOn != value)
                {
                    specIndicOffOn = value;
                    SendPropertyChanged("SpecIndicOffOn");
                }
            }
        }
        /// <summary>
        /// Compared with string inequality, so the comparison is ordinal and case-sensitive, and a
        /// change of letter case alone still raises PropertyChanged.
        /// </summary>
        public string MACAdress
        {
            get { return macAdress; }
            set
            {
                if (macAdress != value)
                {
                    macAdress = value;
                    SendPropertyChanged("MACAdress");
                }
            }
        }

        /// <summary>
        /// Parses value as base-16 text, for example "0A" gives 10 and "FF" gives 255, and assigns
        /// it through the property so that listeners are notified. A null value converts to 0. Text
        /// that is not hex throws FormatException, and the property stays unchanged.
        /// </summary>
        public void AssignValueToProperty(ScaleParameter scaleParameter, string value)
        {
            switch (scaleParameter)
            {
                case ScaleParameter.DecimalPoint:
                    DecimalPoint = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.CurrencyRounding:
                    CurrencyRounding = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.CurrencyScale:
                    CurrencyScale = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.CurrencyPosition:
                    CurrencyPosition = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.BaudRate:
                    BaudRate = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.BeepWhenSelling:
                    BeepWhenSelling = Convert.ToInt32(value, 16);
                    break;
                // Parsed as Int64 so that eight hex digits above "7FFFFFFF" stay positive;
                // Convert.ToInt32 would read "FFFFFFFF" as -1.
                case ScaleParameter.IPAdress:
                    IPAdress = Convert.ToInt64(value, 16);
                    break;
                case ScaleParameter.ClearAfterSell:
                    ClearAfterSell = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.ModeSold:
                    ModeSold = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.CellGain:
                    CellGain = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.CellSampleRate:
                    CellSampleRate = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.CapacityIndex:
                    Capacity = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.Model:
                    Model = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.InitialZero:
                    InitialZero = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.KeyZero:
                    KeyZero = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.DivsZFollow:
                    DivsZFollow = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.TimeZeroFollow:
                    TimeZeroFollow = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.DivsStability:
                    DivsStability = Convert.ToInt32(value, 16);
                    break;
                case ScaleParameter.SpecIndicOffOn:
                    SpecIndicOffOn = Convert.ToInt32(value, 16);
                    break;
                // The MAC text bypasses hex conversion and is stored verbatim.
                case ScaleParameter.MACAdress:
                    MACAdress = value;
                    break;
                // A parameter without a case here is ignored, with no change and no exception.
                default:
                    break;
            }
        }
        /// <summary>
        /// Works as the reverse of AssignValueToProperty. Convert.ToString(x, 16) gives lowercase
        /// digits, so ToUpper is applied, and the result then goes to HelperString.FixLenghtString
        /// with a width and the fill character '0'. For example, CellGain 10 becomes "a", then "A",
        /// and is then fixed to width 2.
        /// </summary>
        public string GetValueFromProperty(ScaleParameter scaleParameter)
        {
            string strValueHex;
            switch (scaleParameter)
            {
                case ScaleParameter.DecimalPoint:
                    strValueHex = Convert.ToString(DecimalPoint, 16).ToUpper();
                    break;
                case ScaleParameter.CurrencyRounding:
                    strValueHex = Convert.ToString(CurrencyRounding, 16).ToUpper();
                    break;
                case ScaleParameter.CurrencyScale:
                    strValueHex = Convert.ToString(CurrencyScale, 16).ToUpper();
                    break;
                case ScaleParameter.CurrencyPosition:
                    strValueHex = Convert.ToString(CurrencyPosition, 16).ToUpper();
                    break;
                case ScaleParameter.BaudRate:
                    strValueHex = Convert.ToString(BaudRate, 16).ToUpper();
                    break;
                case ScaleParameter.BeepWhenSelling:
                    strValueHex = Convert.ToString(BeepWhenSelling, 16).ToUpper();
                    break;
                case ScaleParameter.ClearAfterSell:
                    strValueHex = Convert.ToString(ClearAfterSell, 16).ToUpper();
                    break;
                case ScaleParameter.ModeSold:
                    strValueHex = Convert.ToString(ModeSold, 16).ToUpper();
                    break;
                // Returns early with width 8 instead of falling through to the shared width of 2
                // used for single-byte parameters.
                case ScaleParameter.IPAdress:
                    strValueHex = Convert.ToString(IPAdress, 16).ToUpper();
                    return HelperString.FixLenghtString(strValueHex, 8, '0');
                case ScaleParameter.CellGain:
                    strValueHex = Convert.ToString(CellGain, 16).ToUpper();
                    break;
                case ScaleParameter.CellSampleRate:
                    strValueHex = Convert.ToString(CellSampleRate, 16).ToUpper();
                    break;
                case ScaleParameter.CapacityIndex:
                    strValueHex = Convert.ToString(Capacity, 16).ToUpper();
                    break;
                case ScaleParameter.Model:
                    strValueHex = Convert.ToString(Model, 16).ToUpper();
                    break;
                case ScaleParameter.InitialZero:
                    strValueHex = Convert.ToString(InitialZero, 16).ToUpper();
                    break;
                case ScaleParameter.KeyZero:
                    strValueHex = Convert.ToString(KeyZero, 16).ToUpper();
                    break;
                case ScaleParameter.DivsZFollow:
                    strValueHex = Convert.ToString(DivsZFollow, 16).ToUpper();
                    break;
                case ScaleParameter.TimeZeroFollow:
                    strValueHex = Convert.ToString(TimeZeroFollow, 16).ToUpper();
                    break;
                case ScaleParameter.DivsStability:
                    strValueHex = Convert.ToString(DivsStability, 16).ToUpper();
                    break;
                case ScaleParameter.SpecIndicOffOn:
                    strValueHex = Convert.ToString(SpecIndicOffOn, 16).ToUpper();
                    break;
                // Returns early with width 12 for the MAC text.
                case ScaleParameter.MACAdress:
                    return HelperString.FixLenghtString(macAdress, 12, '0');
                // A parameter without a case returns an empty string and skips the width fixing.
                default:
                    return "";
            }
            // Every parameter that reaches this point shares width 2.
            return HelperString.FixLenghtString(strValueHex, 2, '0');
        }
        /// <summary>
        /// Each ModeSold step adds 500: code 1 gives 500, 2 gives 1000 and 3 gives 1500. Code 0 and
        /// any code out of range give 0.
        /// </summary>
        public long GetDurationModeSold()
        {
            switch (ModeSold)
            {
                case 1:
                    return 500;
                case 2:
                    return 1000;
                case 3:
                    return 1500;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Raised only by the property setters. Clone copies no subscribers to the new instance.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, or does nothing when no handler is attached.
        /// </summary>
        void SendPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Maps the stored index to rate text. Any code outside 0 to 5 also gives "2400", so an
        /// unknown index cannot be told apart from index 0 here.
        /// </summary>
        public string GetBauds()
        {
            switch (baudRate)
            {
                case 0:
                    return "2400";
                case 1:
                    return "9600";
                case 2:
                    return "19200";
                case 3:
                    return "38400";
                case 4:
                    return "57600";
                case 5:
                    return "115200";
                default:
                    return "2400";
            }
        }

        /// <summary>
        /// The reverse of GetBauds: " 19200 " is trimmed and gives BaudRate 2. Null or empty text,
        /// or a rate that is not in the list, leaves BaudRate unchanged.
        /// </summary>
        public void SetBauds(string bauds)
        {
            if (string.IsNullOrEmpty(bauds))
                return;

            switch (bauds.Trim())
            {
                case "2400":
                    BaudRate = 0;
                    break;
                case "9600":
                    BaudRate = 1;
                    break;
                case "19200":
                    BaudRate = 2;
                    break;
                case "38400":
                    BaudRate = 3;
                    break;
                case "57600":
                    BaudRate = 4;
                    break;
                case "115200":
                    BaudRate = 5;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Looks up a fixed value for each capacity index from 0 to 9. Indexes 7 to 9 give 20, and
        /// any other index gives 0.
        /// </summary>
        public int GetMinimumWeight()
        {
            switch (Capacity)
            {
                case 0: return 40;
                case 1: return 100;
                case 2: return 200;
                case 3: return 40;
                case 4: return 100;
                case 5: return 40;
                case 6: return 100;
                case 7: return 20;
                case 8: return 20;
                case 9: return 20;
                default: return 0;

            }
        }

        /// <summary>
        /// The object initializer writes the backing fields directly, so no PropertyChanged fires
        /// while copying. Any new field must be added here too, or the clone will silently get the
        /// default value.
        /// </summary>
        public ScaleConfiguration Clone()
        {
            return new ScaleConfiguration
            {
                decimalPoint = decimalPoint,
                capacity = capacity,
                model = model,
                currencyPosition = currencyPosition,
                baudRate = baudRate,
                currencyScale = currencyScale,
                cellGain = cellGain,
                initialZero = initialZero,
                keyZero = keyZero,
                currencyRounding = currencyRounding,
                beepWhenSelling = beepWhenSelling,
                clearAfterSell = clearAfterSell,
                modeSold = modeSold,
                cellSampleRate = cellSampleRate,
                macAdress = macAdress,
                ipAdress = ipAdress,
                divsZFollow = divsZFollow,
                timeZeroFollow = timeZeroFollow,
                divsStability = divsStability,
                specIndicOffOn = specIndicOffOn
            };
        }
    }
}
