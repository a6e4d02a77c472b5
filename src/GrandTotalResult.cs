using System;

namespace VALTARA
{
    public class GrandTotalResult : ResultFunction
    {
        public GrandTotalResult(ResultFunction resultFunction) : base(resultFunction) { }

        public GrandTotalResult(Exception ex) : base(ex) { }

        public decimal GrandTotal { get; set; }

        /// <summary>
        /// The scale sends the total as whole digits up to the first ';'; decimalPoint places go
        /// after the decimal point, so "0012345;" with 2 gives 123.45.
        /// </summary>
        public void ParseDataGrandTotal(string response, int decimalPoint)
        {
            string digits = response.Split(';')[0].Trim();
            GrandTotal = decimal.Parse(digits) / (decimal)Math.Pow(10, decimalPoint);
        }
    }
}
