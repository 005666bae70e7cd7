/*
 * Logs messages or exceptions, optionally with a LogLevel, and returns logged text limited by a
 * maximum length.
 */
using System;

namespace ObroRia.Services.Interfaces
{
    public interface ILoggerService
    {
        void Log(string message);

        void Log(string message, LogLevel logLevel);

        void Log(Exception e);

        void Log(Exception e, LogLevel level);

        string GetLog(int maxLength);
    }
}
