using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObroRia.Models.Network
{
    /// <summary>The update feed's newest release: its version, notes and installers.</summary>
    public class UpdateManifest
    {
        [JsonConstructor]
        public UpdateManifest(Version version, string releaseNotesUrl, string installerUrl, string installer32Url)
        {
            Version = version;
            ReleaseNotesUrl = releaseNotesUrl;
            InstallerUrl = installerUrl;
            Installer32Url = installer32Url;
        }

        [JsonProperty("version"), JsonConverter(typeof(VersionConverter))] public Version Version { get; }
        [JsonProperty("releaseNotesUrl")] public string ReleaseNotesUrl { get; }
        [JsonProperty("installerUrl")] public string InstallerUrl { get; }
        [JsonProperty("installer32Url")] public string Installer32Url { get; }
    }
}
