/*
 * Records diagnostic events only as log lines, with nothing sent over the network; the
 * unauthenticated variant goes through the same path.
 */
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
    internal class LoggingDiagnosticService : IDiagnosticService
    {
        private ILoggerService Logger { get; set; }

        public LoggingDiagnosticService(ILoggerService logger)
        {
            Logger = logger;
        }

        public void TrackEvent(string eventName, string body)
        {
            // A null body leaves the text after the dash empty, since interpolation writes null as
            // nothing.
            Logger.Log($"Diagnostic Event: {eventName} - {body}");
        }

        public void TrackEventUnauthenticated(string eventName, string body = null)
        {
            TrackEvent(eventName, body);
        }
    }
}
