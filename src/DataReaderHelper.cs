/*
 * Reads typed values from an IDataReader row, by column index or by column name. Each reader
 * returns a default instead of throwing when the column is DBNull: 0, false, null,
 * DateTime.MinValue or Guid.Empty, depending on the type. These defaults match what ParamsHelper
 * turns back into DBNull when writing.
 */
using System;
using System.Text;
using System.Data;
using System.Diagnostics;

namespace VALTARA
{
    public static class DataReaderHelper
    {
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over these small wrappers. The index
        /// overloads read the column's typed getter directly after the null check.
        /// </summary>
        [DebuggerStepThrough]
        public static short GetSmallInt(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return 0;
            return reader.GetInt16(index);
        }

        /// <summary>
        /// The name overloads call GetOrdinal twice, once for the null check and once for the read.
        /// An unknown column name throws at the first call.
        /// </summary>
        [DebuggerStepThrough]
        public static short GetSmallInt(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return 0;
            return reader.GetInt16(reader.GetOrdinal(columnName));
        }

        [DebuggerStepThrough]
        public static int GetInt(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return 0;
            return reader.GetInt32(index);
        }

        [DebuggerStepThrough]
        public static int GetInt(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return 0;
            return reader.GetInt32(reader.GetOrdinal(columnName));
        }

        /// <summary>
        /// Returns null rather than 0 for DBNull, so a stored zero and a missing value can be told
        /// apart; this pairs with ParamsHelper.GetIntOrDBNull.
        /// </summary>
        [DebuggerStepThrough]
        public static int? GetIntNullable(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return null;
            return reader.GetInt32(index);
        }

        [DebuggerStepThrough]
        public static int? GetIntNullable(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return null;
            return reader.GetInt32(reader.GetOrdinal(columnName));
        }

        [DebuggerStepThrough]
        public static long GetLong(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return 0;
            return reader.GetInt64(index);
        }

        [DebuggerStepThrough]
        public static long GetLong(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return 0;
            return reader.GetInt64(reader.GetOrdinal(columnName));
        }

        /// <summary>
        /// DBNull gives null. ParamsHelper.GetStringOrDBNull also writes an empty string as DBNull,
        /// so an empty string written through it reads back here as null.
        /// </summary>
        [DebuggerStepThrough]
        public static string GetString(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return null;
            return reader.GetString(index);
        }

        [DebuggerStepThrough]
        public static string GetString(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return null;
            return reader.GetString(reader.GetOrdinal(columnName));
        }

        [DebuggerStepThrough]
        public static decimal GetDecimal(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return 0;
            return reader.GetDecimal(index);
        }

        [DebuggerStepThrough]
        public static decimal GetDecimal(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return 0;
            return reader.GetDecimal(reader.GetOrdinal(columnName));
        }

        [DebuggerStepThrough]
        public static double GetDouble(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return 0;
            return reader.GetDouble(index);
        }

        [DebuggerStepThrough]
        public static double GetDouble(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return 0;
            return reader.GetDouble(reader.GetOrdinal(columnName));
        }

        [DebuggerStepThrough]
        public static float GetFloat(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return 0;
            return reader.GetFloat(index);
        }

        [DebuggerStepThrough]
        public static float GetFloat(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return 0;
            return reader.GetFloat(reader.GetOrdinal(columnName));
        }

        /// <summary>
        /// DBNull gives DateTime.MinValue, the same value that ParamsHelper.GetDateOrDBNull turns
        /// back into DBNull, so a missing date survives a read followed by a write.
        /// </summary>
        [DebuggerStepThrough]
        public static DateTime GetDateTime(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return DateTime.MinValue;
            return reader.GetDateTime(index);
        }

        [DebuggerStepThrough]
        public static DateTime GetDateTime(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return DateTime.MinValue;
            return reader.GetDateTime(reader.GetOrdinal(columnName));
        }

        [DebuggerStepThrough]
        public static bool GetBoolean(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return false;
            return reader.GetBoolean(index);
        }

        [DebuggerStepThrough]
        public static bool GetBoolean(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return false;
            return reader.GetBoolean(reader.GetOrdinal(columnName));
        }
        
        /// <summary>
        /// Reads through the indexer and casts to byte[] instead of calling IDataReader.GetBytes,
        /// so the whole value comes back in a single array.
        /// </summary>
        [DebuggerStepThrough]
        public static byte[] GetBytes(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return null;
            return (byte[])reader[index];
        }

        [DebuggerStepThrough]
        public static byte[] GetBytes(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return null;
            return (byte[])reader[reader.GetOrdinal(columnName)];
        }

        /// <summary>
        /// DBNull gives Guid.Empty, so callers cannot tell a missing Guid from an all-zero Guid.
        /// </summary>
        [DebuggerStepThrough]
        public static Guid GetGuid(IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
                return Guid.Empty;
            return reader.GetGuid(index);
        }

        [DebuggerStepThrough]
        public static Guid GetGuid(IDataReader reader, string columnName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                return Guid.Empty;
            return reader.GetGuid(reader.GetOrdinal(columnName));
        }
    }
}
