/*
 * Appends text lines to one log file in the temp folder, whose name is fixed on first use from the
 * current tick count. Any write failure is swallowed, so Log never throws to its callers.
 */
using System;
using System.IO;

namespace ObroRia.Setup.UI.Services
{
    public static class Logger
    {
        private static string _logPath;
        public static string LogPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_logPath))
                {
                    _logPath = $"{Path.GetTempPath()}\\ObroRia_Installer_{ DateTime.Now.Ticks.ToString() }.log";
                }
                return _logPath;
            }
        }

        public static void Log(string log)
        {
            try
            {
                File.AppendAllText(LogPath, log + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
