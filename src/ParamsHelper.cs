/*
 * Turns empty values into DBNull.Value for command parameters: null or empty strings, null or
 * zero-length byte arrays, int? without a value, and DateTime.MinValue. Each one mirrors a default
 * returned by DataReaderHelper.
 */
using System;

namespace VALTARA
{
    public static class ParamsHelper
    {
        public static object GetStringOrDBNull(string value)
        {
            if (string.IsNullOrEmpty(value))
                return DBNull.Value;
            return value;
        }

        public static object GetImageOrDBNull(byte[] value)
        {
            if (value == null || value.Length == 0)
                return DBNull.Value;
            return value;
        }

        public static object GetIntOrDBNull(int? value)
        {
            if(!value.HasValue)
                return DBNull.Value;
            return value.Value;
        }

        /// <summary>
        /// DateTime.MinValue stands for "no date" here, which matches what
        /// DataReaderHelper.GetDateTime returns for DBNull.
        /// </summary>
        public static object GetDateOrDBNull(DateTime value)
        {
            if(value == DateTime.MinValue)
                return DBNull.Value;
            return value;
        }

    }
}
