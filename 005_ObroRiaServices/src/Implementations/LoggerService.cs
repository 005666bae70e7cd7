using System;
using System.IO;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Appends timestamped lines to "log.txt" in the app data folder; a message with no level is
    /// Info and an exception with no level is Error.
    /// </summary>
    public class LoggerService : ILoggerService
    {
        private readonly object _fileLock = new object();

        private IAppConfiguration AppConfiguration { get; }
        private IStorageService StorageService { get; }

        private string LogPath => Path.Combine(AppConfiguration.AppDataPath, "log.txt");

        public LoggerService(IAppConfiguration appConfiguration, IStorageService storageService)
        {
            AppConfiguration = appConfiguration;
            StorageService = storageService;
        }

        public void Log(string message)
        {
            Log(message, LogLevel.Info);
        }

        public void Log(string message, LogLevel logLevel)
        {
            var line = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {message}{Environment.NewLine}";
            lock (_fileLock)
            {
                try
                {
                    if (!StorageService.DirectoryExists(AppConfiguration.AppDataPath))
                    {
                        StorageService.CreateDirectory(AppConfiguration.AppDataPath);
                    }

                    File.AppendAllText(LogPath, line);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // Logging never takes the app down; the line is lost.
                }
            }
        }

        public void Log(Exception e)
        {
            Log(e, LogLevel.Error);
        }

        public void Log(Exception e, LogLevel level)
        {
            Log(e.ToString(), level);
        }

        /// <summary>
        /// The newest maxLength characters of the log, for a problem report; empty without a log.
        /// </summary>
        public string GetLog(int maxLength)
        {
            lock (_fileLock)
            {
                if (!StorageService.FileExists(LogPath))
                {
                    return "";
                }

                var log = StorageService.ReadFileShareWrite(LogPath);
                return log.Length > maxLength ? log.Substring(log.Length - Math.Max(0, maxLength)) : log;
            }
        }
    }
}
