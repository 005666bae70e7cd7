/*
 * Reads a SQLite column as a string, returning null for database NULL.
 */
using System.Data.SQLite;

namespace ObroRia.Services.NetFramework.Extensions
{
    internal static class SqliteDataReaderExtensions
    {
        public static string GetNullableString(this SQLiteDataReader reader, int ordinal)
        {
            var value = reader.GetValue(ordinal);

            if (value == System.DBNull.Value)
            {
                return null;
            }

            // A non-string value, such as an integer column, also yields null here instead of
            // throwing.
            return value as string;
        }
    }
}
