/*
 * Holds one reading of a scale display and parses it from a semicolon-separated text frame. The
 * frame's fields are flags, weight with tare, units, price, import and description.
 * ParseDisplayInfo first resets every field through InitializeProperties and then fills them from
 * the frame, so a parsed instance never keeps values from an earlier frame. Each constructor also
 * runs InitializeProperties after the ResultFunction base, so Ok and Error come from the base
 * while the display values start at zero. AreEquals compares two readings field by field, which
 * lets a caller tell whether the display changed.
 */
using System;

namespace VALTARA
{
    public class DisplayInfo : ResultFunction
    {
        public DisplayInfo()
        {
            InitializeProperties();
        }

        public DisplayInfo(Exception ex)
            : base(ex)
        {
            InitializeProperties();
        }

        public DisplayInfo(ResultFunction resultFunction) : base(resultFunction)
        {
            InitializeProperties();
        }

        /// <summary>
        /// IsInService and IsItemFixed are not touched here. ParseWeightWithTara sets IsInService
        /// on every parse, and IsItemFixed keeps whatever the caller set.
        /// </summary>
        private void InitializeProperties()
        {
            Weight = 0.0M;
            Tara = 0.0M;
            Units = 0;
            Price = 0.0M;
            Import = 0.0M;
            HightWeight = false;
            LowWeight = false;
            DoingZero = false;
            IsConnected = true;
            Description = "";
            Flags = new DisplayFlags();
            IsEnabled = true;
        }

        public bool HightWeight { get; set; } //Peso alto (Out of Range by Hight)
        public bool LowWeight { get; set; } //Peso bajo (Out of Range by Low)
        public bool DoingZero { get; set; } //Haciendo Cero
        public bool IsInService { get; set; }
        

        public decimal Weight { get; set; }
        public decimal Tara { get; set; }
        public Int32 Units { get; set; }
        public decimal Price { get; set; }
        public decimal Import { get; set; }
        public string Description { get; set; }
        
        public DisplayFlags Flags { get; private set; }

        public Boolean IsConnected { get; set; }
        public Boolean IsItemFixed { get; set; }
        public Boolean IsEnabled { get; set; }

        /// <summary>
        /// The frame must hold at least three fields after splitting, or the indexing below throws.
        /// Price, Import and Description fall back to 0 or "" when their fields are absent.
        /// </summary>
        public void ParseDisplayInfo(string data)
        {
            InitializeProperties();

            // Drops the first character of the frame and keeps the rest.
            string dataFiltered = data.Substring(1, data.Length - 1);
            // RemoveEmptyEntries discards empty fields, so a blank field shifts every later field
            // one index lower.
            string[] infoDisplay = dataFiltered.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            //Extraemos flags
            var byteRepresentation = Convert.ToString(Convert.ToInt32(infoDisplay[0], 16), 2);
            // The flags field is read as hex and rewritten in base 2 without leading zeros. For
            // example, "1A" becomes 26 and then "11010".
            Flags = new DisplayFlags(byteRepresentation);

            //Extraemos pesoTara
            ParseWeightWithTara(infoDisplay[1]);

            //Extraemos unidades
            Units = Int32.Parse(infoDisplay[2]);


            //Extraemos precio y Importe
            if (infoDisplay.Length > 3)
            {
                Price = HelperString.ConvertToDecimal(infoDisplay[3]);       
            }
            else
            {
                Price = 0.0M;
            }


            if (infoDisplay.Length > 4)
            {
                Import = HelperString.ConvertToDecimal(infoDisplay[4]);
            }
            else
            {
                Import = 0.0M;
            }


            //Extraemos descripción
            if (infoDisplay.Length > 5)
            {                
                // A description of exactly 16 spaces counts as no description and becomes "". Any
                // other text, including a shorter run of spaces, is kept as sent.
                Description = (HelperString.IsTextFillWithCharacter(infoDisplay[5], ' ') && infoDisplay[5].Length == 16) ? "" : infoDisplay[5];                
            }            
            else
            {
                Description = "";
            }
        }        

        /// <summary>
        /// The first 7 characters hold the weight, or a sentinel that fills all 7. All '_' means
        /// low weight, all '^' means high weight, all '-' means zeroing, and all 'M' or all 'm'
        /// means out of service. In every sentinel case Weight stays at the 0 set by
        /// InitializeProperties.
        /// </summary>
        private void ParseWeightWithTara(string weightWithTara)
        {
            string weight = weightWithTara.Substring(0, 7);

            if (HelperString.IsTextFillWithCharacter(weight, '_'))
            {
                LowWeight = true;
                IsInService = true;
            }
            else if (HelperString.IsTextFillWithCharacter(weight, '^'))
            {
                HightWeight = true;
                IsInService = true;
            }
            else if (HelperString.IsTextFillWithCharacter(weight, '-'))
            {
                DoingZero = true;
                IsInService = true;
            }
            else if (HelperString.IsTextFillWithCharacter(weight, 'M') || HelperString.IsTextFillWithCharacter(weight, 'm'))
            {
                IsInService = false;
            }
            else
            {
                Weight = HelperString.ConvertToDecimal(weight);
                IsInService = true;
            }

            // The tare sits between the first '(' and the first ')'. For "  1.234(  0.050)", '('
            // is at 7 and ')' at 15, so Substring(8, 7) gives "  0.050" and Tara is 0.050. Without
            // both brackets, Tara stays 0.
            int indexPesoTaraInicio = weightWithTara.IndexOf("(");
            int indexPesoTaraFin = weightWithTara.IndexOf(")");

            if (indexPesoTaraInicio != -1 && indexPesoTaraFin != -1)
            {
                string taraString = weightWithTara.Substring(indexPesoTaraInicio + 1, Math.Abs(indexPesoTaraInicio + 1 - indexPesoTaraFin));
                Tara = HelperString.ConvertToDecimal(taraString);
            }
        }

        /// <summary>
        /// Returns false for null. Otherwise every display field is compared, along with Ok and the
        /// flags through DisplayFlags.AreEquals. Error, StackTrace and IsEnabled take no part in
        /// the comparison.
        /// </summary>
        public bool AreEquals(DisplayInfo displayInfo)
        {
            bool result = false;

            if (displayInfo != null)
            {
                result = HelperString.AreEquals(displayInfo.Description, Description) &&
                         displayInfo.DoingZero == DoingZero &&
                         displayInfo.HightWeight == HightWeight &&
                         displayInfo.IsInService == IsInService &&
                         displayInfo.Import == Import &&
                         displayInfo.LowWeight == LowWeight &&
                         displayInfo.Price == Price &&
                         displayInfo.Tara == Tara &&
                         displayInfo.Units == Units &&
                         displayInfo.Weight == Weight &&
                         displayInfo.IsConnected == IsConnected &&
                         displayInfo.IsItemFixed == IsItemFixed &&
                         displayInfo.Flags.AreEquals(Flags) && displayInfo.Ok == Ok;
            }

            return result;
        }
    }
}
