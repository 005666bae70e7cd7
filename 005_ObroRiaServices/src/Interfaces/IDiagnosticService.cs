/*
 * Sends named diagnostic events with an optional body, in authenticated and unauthenticated
 * variants.
 */
namespace ObroRia.Services.Interfaces
{
    public interface IDiagnosticService
    {
        void TrackEvent(string eventName, string body = null);

        void TrackEventUnauthenticated(string eventName, string body = null);
    }
}
