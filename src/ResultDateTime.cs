/*
 * Extends a ResultFunction result with a DateTime read from a text reply. Both constructors start
 * the value at DateTime.MinValue, which stays in place until ParseDateTime succeeds.
 */
using System;

namespace VALTARA
{
    public class ResultDateTime : ResultFunction
    {
        #region Constructors

        public ResultDateTime(ResultFunction resultFunction)
            : base(resultFunction)
        {
            this.DateTime = System.DateTime.MinValue;
        }

        public ResultDateTime(Exception ex)
            : base(ex)
        {
            this.DateTime = System.DateTime.MinValue;
        }

        #endregion

        #region Properties

        public DateTime DateTime { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Expects day/month/year, an underscore, then hour:minute:second, with one extra character
        /// at each end. The year part is counted from 2000.
        /// </summary>
        public void ParseDateTime(string data)
        {
            // Drops the first and last characters whatever they are. Then the underscore separates
            // the date from the time.
            string date = data.Substring(1, data.Length - 2);
            string[] aux = date.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            string[] auxDate = aux[0].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string[] auxTime = aux[1].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            // Parse failures or out-of-range fields throw and leave the previous DateTime in
            // place.
            this.DateTime = new DateTime(2000 + int.Parse(auxDate[2]), int.Parse(auxDate[1]), int.Parse(auxDate[0]),
                                                int.Parse(auxTime[0]), int.Parse(auxTime[1]), int.Parse(auxTime[2]));
        }

        #endregion
    }
}
