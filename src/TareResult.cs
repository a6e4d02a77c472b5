/*
 * Holds a tare parsed from the scale's reply: a hex flags byte decoded into three booleans, and a
 * weight. The parameterless and exception constructors set Tare to 0.1, while the ResultFunction
 * constructor leaves it at 0.
 */
namespace VALTARA
{
    using System;

    public class TareResult : ResultFunction
    {
        public TareResult() : base()
        {
            Tare = 0.1M;
        }
        public TareResult(decimal tare)
        {
            Tare = tare;
        }

        public TareResult(Exception ex) : base(ex)
        {
            Tare = 0.1M;
        }
        public TareResult(ResultFunction resultFunction)
            : base(resultFunction)
        {
        }


        public decimal Tare { get; set; }

        public bool ExistsTare { get; set; }

        public bool IsNumericTare { get; set; }

        public bool IsFixedTare { get; set; }

        /// <summary>
        /// The first two characters are the hex flags, turned into a binary string and padded to
        /// five characters before reading positions 1, 3 and 4. The weight is the five digits at
        /// positions 4 to 8, divided by 1000: for example "050001250" gives "01250", which is 1.25.
        /// A reply shorter than nine characters throws.
        /// </summary>
        public void ParseTareResult(string response)
        {
            //La respuesta de la báscula es: XXYYYYY donde XX está en hexa e YYYYY corresponde al decimal

            string strHexFlags = response.Substring(0, 2);

            //Convierto el estado de la tara en valor hexa a un bits
            string strFlagsAsBinary = Convert.ToString(Convert.ToInt32(strHexFlags, 16), 2);
            strFlagsAsBinary = HelperString.FillTextWithCharacter(strFlagsAsBinary, "0", 5);

            ExistsTare = (strFlagsAsBinary[4] == '1' || strFlagsAsBinary[3] == '1');
            IsFixedTare = strFlagsAsBinary[1] == '1';
            IsNumericTare = strFlagsAsBinary[3] == '1';

            // Characters 2 and 3 of the reply are skipped, and the weight digits start at index 4.
            Tare = decimal.Parse(response.Substring(4, 5)) / new decimal(1000);
        }

    }
}
