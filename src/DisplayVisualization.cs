/*
 * Turns a scale's DisplayInfo into the strings, opacities, margins and visibilities the display
 * XAML binds to. AssignDisplayInfo is the single entry point: it picks one state, in this order:
 * disabled or out of service, over or under range, zeroing, high resolution, or normal weighing.
 * It then writes every bound property through its setter. Each setter raises PropertyChanged only
 * when the value really changes, so repeated identical refreshes cause no redraw. The currency
 * decimals set the number mask used for price and amount.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;


namespace VALTARA
{
    public class DisplayVisualization : INotifyPropertyChanged
    {

        #region Fields

        /// <summary>
        /// Null until the first refresh, so bound text is empty before any data arrives.
        /// </summary>
        private string description = null;
        private string weight = null;
        private string weightSufix = null;
        private string price = null;
        private string import = null;
        private string priceSufix = null;
        private string tare = null;
        /// <summary>
        /// Digit templates shown behind the live values; the starting ones match three weight
        /// decimals and two price decimals.
        /// </summary>
        private string weightBackground = "0000.000";
        private string priceBackground = "0000.00";
        /// <summary>
        /// Opacities near zero dim an indicator instead of removing it, so it stays faintly visible
        /// when off.
        /// </summary>
        private double opacityTare;
        private double opacityStability;
        private double opacityZero;
        /// <summary>
        /// Format mask for price and amount, rebuilt by GetMask whenever CurrencyDecimals changes;
        /// the default matches two decimals.
        /// </summary>
        private string currencyMask = "#0.00";
        private string currencyInitials;
        /// <summary>
        /// Starts at 0, so assigning 0 before any other value changes nothing and the mask stays
        /// "#0.00" instead of becoming "#0".
        /// </summary>
        private int currencyDecimals;
        private Visibility currencyVisibility = Visibility.Collapsed;
        private Visibility weightInitialsVisibility = Visibility.Collapsed;
        private Visibility priceSufixVisibility = Visibility.Collapsed;
        private Visibility hiResVisibility = Visibility.Collapsed;
        private Visibility nonWeightVisibility = Visibility.Collapsed;
        private Visibility fixedTareVisibility = Visibility.Collapsed;
        /// <summary>
        /// The only visibility field without an initial value, so it starts as the enum default
        /// until the first refresh sets it.
        /// </summary>
        private Visibility descriptionVisibility;
        private Visibility fixedItemVisibility = Visibility.Collapsed;
        private bool isProgressActive = false;
        /// <summary>
        /// Top margins for the text blocks; a top of -30 shifts the text upward for the over-range
        /// display.
        /// </summary>
        private Thickness marginTextBlock;
        private Thickness marginTextBlockWeight;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Each of these properties follows one pattern: store and notify only when the new value
        /// differs.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.SendPropertyChanged("Description");
                }
            }
        }

        public string CurrencyInitials
        {
            get
            {
                return this.currencyInitials;
            }
            set
            {
                if (this.currencyInitials != value)
                {
                    this.currencyInitials = value;
                    this.SendPropertyChanged("CurrencyInitials");
                }
            }
        }

        /// <summary>
        /// Does not raise PropertyChanged for itself. It rebuilds the mask, and the PriceBackground
        /// assignment is what notifies the UI. For example, 3 gives mask "#0.000" and background
        /// "000.000".
        /// </summary>
        public int CurrencyDecimals
        {
            get
            {
                return this.currencyDecimals;
            }
            set
            {
                if (this.currencyDecimals != value)
                {
                    this.currencyDecimals = value;
                    this.currencyMask = GetMask(this.currencyDecimals);
                    this.PriceBackground = GetPriceBackground(this.currencyDecimals);
                }
            }
        }

        /// <summary>
        /// Changes between "0000.000" for weighed goods and "0000000" for unit counts.
        /// </summary>
        public string WeightBackground
        {
            get
            {
                return this.weightBackground;
            }
            set
            {
                if (this.weightBackground != value)
                {
                    this.weightBackground = value;
                    this.SendPropertyChanged("WeightBackground");
                }
            }
        }

        public string Weight
        {
            get
            {
                return this.weight;
            }
            set
            {
                if (this.weight != value)
                {
                    this.weight = value;
                    this.SendPropertyChanged("Weight");
                }
            }
        }

        public string WeightSufix
        {
            get
            {
                return this.weightSufix;
            }
            set
            {
                if (this.weightSufix != value)
                {
                    this.weightSufix = value;
                    this.SendPropertyChanged("WeightSufix");
                }
            }
        }

        public string Price
        {
            get
            {
                return this.price;
            }
            set
            {
                if (this.price != value)
                {
                    this.price = value;
                    this.SendPropertyChanged("Price");
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one always notifies, even when the value is the same.
        /// </summary>
        public string PriceBackground
        {
            get
            {
                return this.priceBackground;
            }
            set
            {
                this.priceBackground = value;
                this.SendPropertyChanged("PriceBackground");
            }
        }

        public string PriceSufix
        {
            get
            {
                return this.priceSufix;
            }
            set
            {
                if (this.priceSufix != value)
                {
                    this.priceSufix = value;
                    this.SendPropertyChanged("PriceSufix");
                }
            }
        }

        /// <summary>
        /// Total amount for the current reading, formatted with the currency mask in normal mode.
        /// </summary>
        public string Import
        {
            get
            {
                return this.import;
            }
            set
            {
                if (this.import != value)
                {
                    this.import = value;
                    this.SendPropertyChanged("Import");
                }
            }
        }

        public string Tare
        {
            get
            {
                return this.tare;
            }
            set
            {
                if (this.tare != value)
                {
                    this.tare = value;
                    this.SendPropertyChanged("Tare");
                }
            }
        }

        public double OpacityTare
        {
            get
            {
                return opacityTare;
            }
            set
            {
                if (this.opacityTare != value)
                {
                    this.opacityTare = value;
                    this.SendPropertyChanged("OpacityTare");
                }
            }
        }

        public double OpacityStability
        {
            get
            {
                return opacityStability;
            }
            set
            {
                if (this.opacityStability != value)
                {
                    this.opacityStability = value;
                    this.SendPropertyChanged("OpacityStability");
                }
            }
        }

        public double OpacityZero
        {
            get
            {
                return opacityZero;
            }
            set
            {
                if (this.opacityZero != value)
                {
                    this.opacityZero = value;
                    this.SendPropertyChanged("OpacityZero");
                }
            }
        }

        public Visibility WeightInitialsVisibility
        {
            get
            {
                return weightInitialsVisibility;
            }
            set
            {
                if (this.weightInitialsVisibility != value)
                {
                    this.weightInitialsVisibility = value;
                    this.SendPropertyChanged("WeightInitialsVisibility");
                }
            }
        }

        public Visibility PriceSufixVisibility
        {
            get
            {
                return this.priceSufixVisibility;
            }
            set
            {
                if (this.priceSufixVisibility != value)
                {
                    this.priceSufixVisibility = value;
                    this.SendPropertyChanged("PriceSufixVisibility");
                }
            }
        }

        public Visibility CurrencyVisibility
        {
            get
            {
                return this.currencyVisibility;
            }
            set
            {
                if (this.currencyVisibility != value)
                {
                    this.currencyVisibility = value;
                    this.SendPropertyChanged("CurrencyVisibility");
                }
            }
        }

        public Visibility HiResVisibility
        {
            get
            {
                return this.hiResVisibility;
            }
            set
            {
                if (this.hiResVisibility != value)
                {
                    this.hiResVisibility = value;
                    this.SendPropertyChanged("HiResVisibility");
                }
            }
        }

        public Visibility NonWeightVisibility
        {
            get
            {
                return this.nonWeightVisibility;
            }
            set
            {
                if (this.nonWeightVisibility != value)
                {
                    this.nonWeightVisibility = value;
                    this.SendPropertyChanged("NonWeightVisibility");
                }
            }
        }

        public Visibility FixedTareVisibility
        {
            get
            {
                return this.fixedTareVisibility;
            }
            set
            {
                if (this.fixedTareVisibility != value)
                {
                    this.fixedTareVisibility = value;
                    this.SendPropertyChanged("FixedTareVisibility");
                }
            }
        }

        public Visibility DescriptionVisibility
        {
            get
            {
                return this.descriptionVisibility;
            }
            set
            {
                if (this.descriptionVisibility != value)
                {
                    this.descriptionVisibility = value;
                    this.SendPropertyChanged("DescriptionVisibility");
                }
            }
        }

        public Visibility FixedItemVisibility
        {
            get
            {
                return this.fixedItemVisibility;
            }
            set
            {
                if (this.fixedItemVisibility != value)
                {
                    this.fixedItemVisibility = value;
                    this.SendPropertyChanged("FixedItemVisibility");
                }
            }
        }

        public bool IsProgressActive
        {
            get
            {
                return isProgressActive;
            }
            set
            {
                if (this.isProgressActive != value)
                {
                    this.isProgressActive = value;
                    this.SendPropertyChanged("IsProgressActive");
                }
            }
        }

        public Thickness MarginTextBlock
        {
            get
            {
                return marginTextBlock;
            }
            set
            {
                if (this.marginTextBlock != value)
                {
                    this.marginTextBlock = value;
                    this.SendPropertyChanged("MarginTextBlock");
                }
            }
        }

        public Thickness MarginTextBlockWeight
        {
            get
            {
                return marginTextBlockWeight;
            }
            set
            {
                if (this.marginTextBlockWeight != value)
                {
                    this.marginTextBlockWeight = value;
                    this.SendPropertyChanged("MarginTextBlockWeight");
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Maps a reading to display state. The first matching branch wins, so a disabled scale
        /// that is also over range shows the disabled state. IsProgressActive and HiResVisibility
        /// are set in every branch.
        /// </summary>
        public void AssignDisplayInfo(DisplayInfo info)
        {
            IsProgressActive = info.Flags.HayAccionEnProgreso;

            // The disabled and out-of-service state dashes every value and dims every indicator.
            // Tare, WeightSufix and PriceSufix keep their last values here; only their indicators
            // and visibilities change.
            if (!info.IsEnabled || !info.IsInService)
            {
                MarginTextBlock = new Thickness(0, 0, 0, 0);
                MarginTextBlockWeight = new Thickness(0, 0, 0, 0);
                WeightBackground = "0000.000";
                Weight = "--------";
                Price = "--------";
                Import = "--------";
                OpacityTare = 0.02;
                OpacityStability = 0.07;
                OpacityZero = 0.07;
                NonWeightVisibility = Visibility.Collapsed;
                CurrencyVisibility = Visibility.Collapsed;
                WeightInitialsVisibility = Visibility.Collapsed;
                PriceSufixVisibility = Visibility.Collapsed;
                FixedTareVisibility = Visibility.Collapsed;
                FixedItemVisibility = Visibility.Collapsed;
                // Only a disabled scale shows a text. An enabled scale that is out of service
                // shows no description.
                if (!info.IsEnabled)
                {
                    Description = "Disabled";
                    DescriptionVisibility = Visibility.Visible;
                }
                else
                {
                    Description = "";
                    DescriptionVisibility = Visibility.Collapsed;
                }
            }
            else if ((info.HightWeight || info.LowWeight) && !info.Flags.IsModoAltaResolucion)
            {
                WeightBackground = "0000.000";
                Weight = "________";
                Price = "_______";
                Import = "_______";
                // Over range lifts both text rows by 30 units; under range keeps them in their
                // normal place.
                if (info.HightWeight)
                {
                    MarginTextBlockWeight = new Thickness(0, -30, 0, 0);
                    MarginTextBlock = new Thickness(0, -30, 0, 0);
                }
                else
                {
                    MarginTextBlock = new Thickness(0, 0, 0, 0);
                    MarginTextBlockWeight = new Thickness(0, 0, 0, 0);
                }
                OpacityTare = 0.02;
                OpacityStability = 0.07;
                OpacityZero = 0.07;
                NonWeightVisibility = Visibility.Collapsed;
                CurrencyVisibility = Visibility.Collapsed;
                WeightInitialsVisibility = Visibility.Collapsed;
                PriceSufixVisibility = Visibility.Collapsed;
                FixedTareVisibility = Visibility.Collapsed;
                FixedItemVisibility = Visibility.Collapsed;
                DescriptionVisibility = Visibility.Collapsed;
                Description = "";
            }
            else if (info.DoingZero)
            {
                MarginTextBlock = new Thickness(0, 0, 0, 0);
                MarginTextBlockWeight = new Thickness(0, 0, 0, 0);
                WeightBackground = "0000.000";
                Weight = "---------";
                Price = "---------";
                Import = "---------";
                OpacityTare = 0;
                OpacityStability = 0.07;
                OpacityZero = 0.07;
                NonWeightVisibility = Visibility.Collapsed;
                CurrencyVisibility = Visibility.Collapsed;
                WeightInitialsVisibility = Visibility.Collapsed;
                PriceSufixVisibility = Visibility.Collapsed;
                FixedTareVisibility = Visibility.Collapsed;
                FixedItemVisibility = Visibility.Collapsed;
                Description = "";
                DescriptionVisibility = Visibility.Collapsed;
            }
            else if (info.Flags.IsModoAltaResolucion)
            {
                MarginTextBlock = new Thickness(0, 0, 0, 0);
                MarginTextBlockWeight = new Thickness(0, 0, 0, 0);
                WeightBackground = "0000.000";
                // Here the range checks affect only the weight row; price and amount are still
                // shown as numbers.
                if (info.HightWeight)
                {
                    Weight = "________";
                    MarginTextBlockWeight = new Thickness(0, -30, 0, 0);
                }
                else if (info.LowWeight)
                {
                    Weight = "________";
                    MarginTextBlockWeight = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    Weight = info.Weight.ToString("#0.000");
                    MarginTextBlockWeight = new Thickness(0, 0, 0, 0);
                }
                Price = info.Price.ToString("#0.0");
                Import = info.Import.ToString("#0");
                PriceSufix = "";
                CurrencyVisibility = Visibility.Collapsed;
                // The tare indicator is hidden completely in this mode, while stability and zero
                // still follow the flags.
                OpacityTare = 0;
                OpacityStability = info.Flags.HayPesoEstable ? 1 : 0.07;
                OpacityZero = info.Flags.HayPesoCero ? 1 : 0.07;
                NonWeightVisibility = Visibility.Collapsed;
                CurrencyVisibility = Visibility.Collapsed;
                WeightInitialsVisibility = Visibility.Collapsed;
                PriceSufixVisibility = Visibility.Collapsed;
                FixedTareVisibility = Visibility.Collapsed;
                FixedItemVisibility = Visibility.Collapsed;
                DescriptionVisibility = Visibility.Collapsed;
                Description = "";

            }
            else
            {
                MarginTextBlock = new Thickness(0, 0, 0, 0);
                MarginTextBlockWeight = new Thickness(0, 0, 0, 0);
                Price = info.Price.ToString(currencyMask);
                WeightInitialsVisibility = Visibility.Visible;

                // Products sold by unit show a whole-number count with a "U" suffix and a
                // seven-digit background. With "€" as initials the price suffix becomes "€/U".
                if (info.Flags.IsProductoNoPesado)
                {
                    NonWeightVisibility = Visibility.Visible;
                    WeightBackground = "0000000";
                    Weight = info.Units.ToString("#0");
                    WeightSufix = "U";
                    PriceSufix = string.Format("{0}/{1}", CurrencyInitials, "U");
                }
                else
                {
                    NonWeightVisibility = Visibility.Collapsed;
                    WeightBackground = "0000.000";
                    Weight = info.Weight.ToString("#0.000");
                    WeightSufix = "kg";
                    // Weighed goods show the price either per kg or per 100 g, chosen by the
                    // IsPrecioPorKg flag; for example "€/kg" or "€/100g".
                    if (info.Flags.IsPrecioPorKg)
                        PriceSufix = string.Format("{0}/{1}", CurrencyInitials, "kg");
                    else
                        PriceSufix = string.Format("{0}/{1}", CurrencyInitials, "100g");
                }
                Import = info.Import.ToString(currencyMask);
                CurrencyVisibility = Visibility.Visible;
                PriceSufixVisibility = Visibility.Visible;

                // Tare is always written with three decimals. The fixed-tare and fixed-item
                // markers appear only when their flags are set.
                Tare = info.Tara.ToString("#0.000");
                FixedTareVisibility = info.Flags.IsTaraFija ? Visibility.Visible : Visibility.Collapsed;
                FixedItemVisibility = info.IsItemFixed ? Visibility.Visible : Visibility.Collapsed;

                // Indicators switch between full opacity and their dimmed value, never between
                // visible and collapsed.
                OpacityTare = info.Flags.HayTara ? 1 : 0.02;
                OpacityStability = info.Flags.HayPesoEstable ? 1 : 0.07;
                OpacityZero = info.Flags.HayPesoCero ? 1 : 0.07;

                // A description made only of spaces is treated as empty and hidden. Otherwise the
                // untrimmed text is shown.
                if (string.IsNullOrEmpty(info.Description.Trim()))
                {
                    DescriptionVisibility = Visibility.Collapsed;
                    Description = "";
                }
                else
                {
                    DescriptionVisibility = Visibility.Visible;
                    Description = info.Description;
                }
            }

            // Set after every branch, so the high-resolution marker follows the flag even in the
            // disabled, range and zeroing states.
            HiResVisibility = info.Flags.IsModoAltaResolucion ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Notifies bindings that one property changed; with no subscribers nothing is raised.
        /// </summary>
        protected void SendPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a numeric mask with the given number of fixed decimals: 2 gives "#0.00", and 0 or
        /// a negative count gives "#0".
        /// </summary>
        private string GetMask(int decimals)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("#0");
            if (decimals > 0)
            {
                builder.Append(".");
                for (int i = 0; i < decimals; i++)
                {
                    builder.Append("0");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Places the decimal point in a six-digit template counted from the right: 2 gives
        /// "0000.00" and 5 gives "0.00000". Values of 0 or less, or 6 or more, return "000000" with
        /// no point.
        /// </summary>
        private string GetPriceBackground(int decimals)
        {
            string backLevel = "000000";
            if (decimals > 0 && decimals < 6)
                backLevel = backLevel.Insert(6 - decimals, ".");
            return backLevel;
        }

        #endregion
    }
}
