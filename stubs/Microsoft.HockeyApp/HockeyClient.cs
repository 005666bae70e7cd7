// Stand-in for the HockeyApp crash reporting client, whose service can't be had here. It keeps
// the app id it is configured with and sends nothing.
using System.Threading.Tasks;

namespace Microsoft.HockeyApp
{
    public class HockeyClient
    {
        public static HockeyClient Current { get; } = new HockeyClient();

        public string AppIdentifier { get; private set; }

        public void Configure(string appIdentifier)
        {
            AppIdentifier = appIdentifier;
        }

        /// <summary>No crash reports are stored or sent, so none is ever sent: false.</summary>
        public Task<bool> SendCrashesAsync(bool sendAutomatically)
        {
            return Task.FromResult(false);
        }
    }
}
