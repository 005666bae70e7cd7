using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models.HostResolver;
using ObroRia.Models.VaultItems;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Reads hosts out of addresses and tells whether two addresses belong to the same site, using
    /// the public suffix list and the server's groups of domains that count as one site.
    /// </summary>
    public interface IHostResolverService
    {
        /// <summary>
        /// The registrable domain of the address (e.g. "example.co.uk" for
        /// "https://login.example.co.uk/x"), the host itself for an IP address, a single-label host
        /// or a public suffix, and null when the address has no host.
        /// </summary>
        string GetTopLevelHost(string url);

        HostMatch MatchesHost(string url, string otherUrl);

        bool IsValidUrl(string url);

        /// <summary>
        /// The domains that count as the same site as the address, or null when it is in no group.
        /// </summary>
        IEnumerable<string> GetWhitelistGroup(string url);

        /// <summary>
        /// Loads the list from a file in the format of the public suffix list; the rules in use
        /// stay as they were when the file can't be read.
        /// </summary>
        Result SetPublicSuffixList(string path);

        void SetDomainsList(Domains domains);
    }
}
