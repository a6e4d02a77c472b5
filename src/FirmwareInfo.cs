/*
 * Carries firmware and access details parsed from the scale's text replies, on top of the
 * ResultFunction result it inherits. Its three constructors only forward to the base class. The
 * two parse methods fill the properties only when a reply splits into the expected number of
 * parts; otherwise the properties keep their previous values.
 */
namespace VALTARA
{
    using System;

    public class FirmwareInfo : ResultFunction
    {
        public FirmwareInfo() : base() { }
        public FirmwareInfo(Exception ex) : base(ex) { }
        public FirmwareInfo(ResultFunction resultFunction) : base(resultFunction) { }


        public string FirmwareVersion { get; set; }
        public DateTime FirmwareDate { get; set; }
        public string LastAccessPassword { get; set; }
        public int AccessCount { get; set; }
        public DateTime LastAccessDate { get; set; }

        /// <summary>
        /// Expects "password;count;day/month/yy;hh:mm:ss". Empty fields are dropped before
        /// counting, so a reply with three or five fields sets nothing.
        /// </summary>
        public void ParseDataAccessInfo(string dataAccessInfo)
        {
            string[] headSplit = dataAccessInfo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (headSplit.Length == 4)
            {
                LastAccessPassword = headSplit[0];
                AccessCount = int.Parse(headSplit[1]);

                string[] datePart = headSplit[2].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string[] timePart = headSplit[3].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                if (datePart.Length == 3 && timePart.Length == 3)
                {
                    // The reply gives a two-digit year, which is added to 2000. The date fields
                    // arrive as day/month/year and are reordered into the year, month, day order
                    // of the constructor.
                    LastAccessDate = new DateTime(2000 + int.Parse(datePart[2]), int.Parse(datePart[1]), int.Parse(datePart[0]),
                        int.Parse(timePart[0]), int.Parse(timePart[1]), int.Parse(timePart[2]));
                }
            }
        }

        /// <summary>
        /// Splits on double quotes and needs exactly three non-empty pieces. The first piece gives
        /// the version, the middle piece is ignored, and the last piece holds
        /// "day/MMM/yyyy@hh:mm:ss" with any ';' removed.
        /// </summary>
        public void ParseDataFirmwareInfo(string dataFirmwareInfo)
        {
            string[] splittedInfo = dataFirmwareInfo.Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries);

            // The version is the first piece without its first character.
            if (splittedInfo.Length == 3)
            {
                /*Version del firmware*/
                FirmwareVersion = splittedInfo[0].Substring(1, splittedInfo[0].Length - 1);

                /*Procesamiento de fecha y hora*/
                string[] dateTimeParts = splittedInfo[2].Replace(";", "").Split(new char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
                if (dateTimeParts.Length == 2)
                {
                    string[] dateParts = dateTimeParts[0].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] timeParts = dateTimeParts[1].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                    // The year here is taken as written, not offset from 2000, and the month comes
                    // from its text abbreviation.
                    FirmwareDate = new DateTime(int.Parse(dateParts[2]), GetMonthNumber(dateParts[1]), int.Parse(dateParts[0]),
                        int.Parse(timeParts[0]), int.Parse(timeParts[1]), int.Parse(timeParts[2]));
                }
            }
        }

        /// <summary>
        /// Matches Spanish three-letter month abbreviations regardless of case. An unknown
        /// abbreviation gives 0, which DateTime does not accept as a month, so
        /// ParseDataFirmwareInfo throws for such a reply.
        /// </summary>
        int GetMonthNumber(string shortMonthName)
        {
            switch (shortMonthName.ToUpper())
            {
                case "ENE": return 1;
                case "FEB": return 2;
                case "MAR": return 3;
                case "ABR": return 4;
                case "MAY": return 5;
                case "JUN": return 6;
                case "JUL": return 7;
                case "AGO": return 8;
                case "SEP": return 9;
                case "OCT": return 10;
                case "NOV": return 11;
                case "DIC": return 12;
                default: return 0;
            }
        }
    }
}
