using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObroRia.Models.HostResolver
{
    /// <summary>
    /// The domain data the server sends from /domains: groups of registrable domains that count as
    /// one site, e.g. ["google.com", "youtube.com"], so a login saved for one fills on the others.
    /// </summary>
    public class Domains
    {
        [JsonProperty("whitelist")]
        public List<List<string>> Whitelist { get; }

        [JsonConstructor]
        public Domains(List<List<string>> whitelist)
        {
            Whitelist = whitelist ?? new List<List<string>>();
        }
    }
}
