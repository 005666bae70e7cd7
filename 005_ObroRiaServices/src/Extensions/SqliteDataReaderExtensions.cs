/*
 * Reads a column as a string, turning database NULL into null.
 */
using System;
using Microsoft.Data.Sqlite;

namespace ObroRia.Services.Extensions
{
    internal static class SqliteDataReaderExtensions
    {
        public static string GetNullableString(this SqliteDataReader reader, int ordinal)
        {
            var value = reader.GetValue(ordinal);
            if (value == DBNull.Value)
            {
                return null;
            }

            // Non-string values also come back null rather than throwing.
            return value as string;
        }
    }
}
