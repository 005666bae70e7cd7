/*
 * Sends diagnostic events to the API as ClientEvent records holding the event name and body along
 * with the platform, OS version, process architecture, app version and a UTC timestamp. Both
 * tracking methods build the record the same way and differ only in which API send method they
 * call.
 */
using ObroRia.Common;
using ObroRia.Models.Network;
using ObroRia.Services.Interfaces;
using System;
using System.Threading.Tasks;

namespace ObroRia.Services.Implementations
{
    internal class KibanaDiagnosticService : IDiagnosticService
    {
        private IAppConfiguration AppConfig { get; }
        private IApiClientService Api { get; }

        private static readonly string Platform = "windows";
        private string Architecture { get; }

        public KibanaDiagnosticService(IAppConfiguration config, IApiClientService api)
        {
            AppConfig = config;
            Api = api;
            // IntPtr.Size is 8 in a 64-bit process, giving x64; a 32-bit process gives 4 and so
            // x86.
            Architecture = IntPtr.Size == 8 ? "x64" : "x86";
        }

        public void TrackEvent(string eventName, string body = null)
        {
            ClientEvent clientEvent = CreateClientEvent(eventName, body);
            // The send runs on the thread pool and is not awaited, so the call returns at once and
            // neither the send's result nor its exceptions reach the caller.
            Task.Run(async () => await Api.SendEventAsync(clientEvent));
        }

        public void TrackEventUnauthenticated(string eventName, string body = null)
        {
            ClientEvent clientEvent = CreateClientEvent(eventName, body);
            Task.Run(async () => await Api.SendEventUnauthenticatedAsync(clientEvent));
        }

        private ClientEvent CreateClientEvent(string eventName, string body)
        {
            // The timestamp is taken when the event is built, before the background send starts.
            return new ClientEvent(eventName, body, Platform, AppConfig.OSVersionNumber, null, Architecture, AppConfig.AppVersion, DateTime.UtcNow);
        }
    }
}
