/*
 * Reads a string column and returns String.Empty instead of throwing when the value is DBNull.
 */
using System;
using System.Data.SqlClient;

namespace SendToDigipoort.Classes
{
    public static class DataReaderExtensions
    {
        public static string GetNullString(this SqlDataReader reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetString(colIndex);

            return String.Empty;
        }
    }
}
