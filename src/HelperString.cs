/*
 * Static string helpers used when parsing and formatting scale data: digit checks, sentinel
 * checks, culture-aware decimal parsing, padding, truncation, reversal and null-aware equality.
 * None of them throws on bad numeric text; ConvertToDecimal returns 0 instead.
 */
using System;
using System.Text;

namespace VALTARA
{
    public static class HelperString
    {
        /// <summary>
        /// Walks each character and returns false at the first one whose ASCII byte lies outside
        /// 48–57, the codes of '0' to '9'. An empty string returns true.
        /// </summary>
        public static Boolean IsNumeric(string cadena)
        {
            Boolean result = true;

            for (int i = 0; i < cadena.Length; i++)
            {
                byte[] bits = System.Text.Encoding.ASCII.GetBytes(cadena[i] + "");

                if (bits[0] < 48 || bits[0] > 57)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the text is non-empty and every character equals caracter. Null
        /// or "" gives false.
        /// </summary>
        public static Boolean IsTextFillWithCharacter(string texto, Char caracter)
        {
            Boolean result = false;

            if (!string.IsNullOrEmpty(texto))
            {
                for (int i = 0; i < texto.Length; i++)
                {
                    if (texto[i] != caracter)
                    {
                        return false;
                    }
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Replaces both ',' and '.' with the current culture's decimal separator before parsing,
        /// so either mark works. Under a culture whose separator is ',', "-1.250" becomes "-1,250".
        /// The sign is stripped, "1,250" parses to 1.25, and the result is -1.25. Null, empty or
        /// unparsable text gives 0.
        /// </summary>
        public static decimal ConvertToDecimal(string value)
        {
            decimal result = 0.0M;

            if (!string.IsNullOrEmpty(value))
            {
                string separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                string quitarSeparador = value.Replace(",", separator);
                quitarSeparador = quitarSeparador.Replace(".", separator).Trim();

                bool esNegativo = false;

                // A leading sign is removed before TryParse and a minus is applied afterwards. A
                // '+' is simply dropped.
                if (quitarSeparador.StartsWith("-") || quitarSeparador.StartsWith("+"))
                {
                    esNegativo = quitarSeparador.StartsWith("-");
                    quitarSeparador = quitarSeparador.Substring(1, quitarSeparador.Length - 1);
                }

                if (!decimal.TryParse(quitarSeparador, out result))
                {
                    result = 0.0m;
                }

                if (esNegativo)
                {
                    result = result * (-1);
                }
            }

            return result;
        }

        /// <summary>
        /// Left-pads by prepending caracter until the length reaches longitudFinal, so ("12", "0",
        /// 5) gives "00012". Text already that long or longer is returned unchanged.
        /// </summary>
        public static string FillTextWithCharacter(string texto, string caracter, int longitudFinal)
        {
            int longFill = longitudFinal - texto.Length;

            if (longFill > 0)
            {
                for (int i = 0; i < longFill; i++)
                {
                    texto = caracter + texto;
                }
            }

            return texto;
        }

        /// <summary>
        /// Reverses the string one character at a time. Null or "" is returned as given.
        /// </summary>
        public static string InvertString(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string resultado = "";

                for (int i = value.Length - 1; i >= 0; i--)
                {
                    resultado = resultado + value[i];
                }

                return resultado;
            }

            return value;
        }

        /// <summary>
        /// Forces the result to exactly fixedLenght by left-padding or by keeping the leftmost
        /// characters. For example, ("ABCDEFG", 4, ' ') gives "ABCD". Null is treated as "" and
        /// padded.
        /// </summary>
        public static string FixLenghtString(string value, int fixedLenght, char fillCharacter)
        {
            string result = "";

            if (value == null || value.Length < fixedLenght)
            {
                result = HelperString.FillTextWithCharacter(value ?? "", fillCharacter.ToString(), fixedLenght);
            }
            else if (value.Length > fixedLenght)
            {
                result = value.Substring(0, fixedLenght);
            }
            else
            {
                result = value;
            }

            return result;
        }

        /// <summary>
        /// Two nulls are equal, and one null is not equal to anything. Otherwise the comparison is
        /// ordinal and case-sensitive through string.Equals.
        /// </summary>
        public static bool AreEquals(string value1, string value2)
        {
            if (value1 == null && value2 == null)
            {
                return true;
            }
            else if (value1 == null || value2 == null)
            {
                return false;
            }
            else
            {
                return value1.Equals(value2);
            }
        }
    }
}
