using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Reads a browser's SQLite file through a copy, because the browser keeps the file locked
    /// while it runs.
    /// </summary>
    internal static class BrowserDatabase
    {
        public static T Read<T>(string path, Func<SqliteConnection, T> read)
        {
            var copy = Path.GetTempFileName();
            try
            {
                File.Copy(path, copy, true);
                SQLitePCL.Batteries.Init();
                var connectionString = new SqliteConnectionStringBuilder { DataSource = copy, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString();
                using (var connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    return read(connection);
                }
            }
            finally
            {
                File.Delete(copy);
            }
        }
    }
}
