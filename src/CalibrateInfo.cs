/*
 * Reports whether the scale is calibrated, using the weight parsed from its calibration reply.
 */
using System;

namespace VALTARA
{
    public class CalibrateInfo : ResultFunction
    {
        public CalibrateInfo() : base() { }

        public CalibrateInfo(ResultFunction resultFunction) : base(resultFunction) { }

        public CalibrateInfo(Exception ex)
            : base(ex)
        {
            IsCalibrated = false;
        }


        public bool IsCalibrated { get; set; }
        public decimal CalibrateWeight { get; set; }

        /// <summary>
        /// Reads the text between the first ':' and the first ';'. For example, "W:2.500;" gives
        /// 2.5 and IsCalibrated true, while a weight of exactly 0.1 counts as not calibrated.
        /// </summary>
        public void ParseCalibrateWeight(string response)
        {
            int iniHead = response.IndexOf(':');
            int eofHead = response.IndexOf(';');

            string strWeight = response.Substring(iniHead + 1, eofHead - iniHead - 1);
            CalibrateWeight = decimal.Parse(strWeight, System.Globalization.CultureInfo.InvariantCulture);
            IsCalibrated = CalibrateWeight > 0.1M;
        }
    }
}
