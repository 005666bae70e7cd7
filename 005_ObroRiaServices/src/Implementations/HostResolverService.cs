using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ObroRia.Common;
using ObroRia.Models.HostResolver;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Resolves hosts with the rules of the public suffix list (plain rules, "*." wildcards and
    /// "!" exceptions). Until a list is set only the default rule applies: the last label is the
    /// suffix, so "login.example.co.uk" resolves to "co.uk" rather than "example.co.uk".
    /// </summary>
    public class HostResolverService : IHostResolverService
    {
        private class SuffixRules
        {
            public readonly HashSet<string> Rules = new HashSet<string>();
            /// <summary>"ck" for the rule "*.ck".</summary>
            public readonly HashSet<string> Wildcards = new HashSet<string>();
            /// <summary>"www.ck" for the rule "!www.ck".</summary>
            public readonly HashSet<string> Exceptions = new HashSet<string>();
        }

        /// <summary>
        /// A parsed address. Name is the registrable domain without its suffix ("example" for
        /// "example.co.uk"), null for an IP address or a host that is itself a suffix.
        /// </summary>
        private class Address
        {
            public string Host;
            public int Port;
            public string Domain;
            public string Name;
        }

        private static readonly IdnMapping Idn = new IdnMapping();

        // Both are replaced whole, never changed in place, so readers on other threads see either
        // the old or the new set.
        private SuffixRules _suffixRules = new SuffixRules();
        private Dictionary<string, List<string>> _whitelistGroups = new Dictionary<string, List<string>>();

        public HostResolverService(IPersistenceService persistence)
        {
            // The domains synced last time; the suffix list is set by the sync service on unlock.
            var domains = persistence.GetObject<Domains>(HostResolverPersistenceKey.Domains);
            if (domains?.IsSuccess == true)
            {
                SetDomainsList(domains.Value);
            }
        }

        public Result SetPublicSuffixList(string path)
        {
            var rules = new SuffixRules();
            try
            {
                foreach (var rawLine in File.ReadLines(path))
                {
                    // A rule is the first word of a line; "//" starts a comment line.
                    var line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("//"))
                    {
                        continue;
                    }

                    var rule = line.Split(new[] { ' ', '\t' }, 2)[0];
                    if (rule.StartsWith("!"))
                    {
                        AddRule(rules.Exceptions, rule.Substring(1));
                    }
                    else if (rule.StartsWith("*."))
                    {
                        AddRule(rules.Wildcards, rule.Substring(2));
                    }
                    else
                    {
                        AddRule(rules.Rules, rule);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return Result.Failure(ErrorType.StorageInvalidState, e.Message);
            }

            // An empty or cut-off download keeps the rules in use.
            if (rules.Rules.Count == 0)
            {
                return Result.Failure(ErrorType.BadDataFormat, "No rules in " + path);
            }

            _suffixRules = rules;
            return Result.Success();
        }

        public void SetDomainsList(Domains domains)
        {
            var groups = new Dictionary<string, List<string>>();
            foreach (var group in domains?.Whitelist ?? new List<List<string>>())
            {
                var members = group.Where(d => !string.IsNullOrEmpty(d)).Select(d => ToAscii(d.Trim())).Where(d => d != null).ToList();
                foreach (var domain in members)
                {
                    groups[domain] = members;
                }
            }

            _whitelistGroups = groups;
        }

        public string GetTopLevelHost(string url)
        {
            return Resolve(url)?.Domain;
        }

        public HostMatch MatchesHost(string url, string otherUrl)
        {
            var address = Resolve(url);
            var other = Resolve(otherUrl);
            if (address == null || other == null)
            {
                return HostMatch.No;
            }

            if (address.Host == other.Host)
            {
                return address.Port == other.Port ? HostMatch.ExactMatch : HostMatch.Match;
            }

            if (address.Name == null || other.Name == null)
            {
                return HostMatch.No;
            }

            if (address.Domain == other.Domain)
            {
                return HostMatch.Match;
            }

            if (_whitelistGroups.TryGetValue(address.Domain, out var group) && group.Contains(other.Domain))
            {
                return HostMatch.WhitelistMatch;
            }

            // The same name under another suffix, e.g. "example.com" and "example.co.uk".
            return address.Name == other.Name ? HostMatch.DomainMatch : HostMatch.No;
        }

        public bool IsValidUrl(string url)
        {
            var address = Resolve(url);
            // A bare word such as "bank" or "1234" is a search term, not an address.
            return address != null && (url.Contains(".") || url.Contains("[") || address.Host == "localhost");
        }

        public IEnumerable<string> GetWhitelistGroup(string url)
        {
            var domain = Resolve(url)?.Domain;
            return domain != null && _whitelistGroups.TryGetValue(domain, out var group) ? group : null;
        }

        private Address Resolve(string url)
        {
            if (string.IsNullOrWhiteSpace(url) || url.Trim().Any(char.IsWhiteSpace))
            {
                return null;
            }

            url = url.Trim();
            // Addresses are often saved without a scheme, e.g. "example.com/login".
            if (!url.Contains("://"))
            {
                url = "http://" + url;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
            {
                return null;
            }

            var address = new Address { Port = uri.IsDefaultPort ? -1 : uri.Port };
            if (uri.HostNameType != UriHostNameType.Dns)
            {
                address.Host = address.Domain = uri.Host;
                return address;
            }

            address.Host = ToAscii(uri.Host.TrimEnd('.'));
            if (address.Host == null)
            {
                return null;
            }

            var labels = address.Host.Split('.');
            var suffixStart = FindSuffixStart(labels);
            if (suffixStart == 0)
            {
                // The host is itself a suffix (or a single label such as "localhost").
                address.Domain = address.Host;
                return address;
            }

            address.Domain = string.Join(".", labels, suffixStart - 1, labels.Length - suffixStart + 1);
            address.Name = labels[suffixStart - 1];
            return address;
        }

        /// <summary>
        /// The index of the first label of the public suffix. The longest matching rule wins, an
        /// exception rule ends one label short of itself, and with no match the last label is
        /// the suffix.
        /// </summary>
        private int FindSuffixStart(string[] labels)
        {
            var rules = _suffixRules;
            for (int i = 0; i < labels.Length; i++)
            {
                var candidate = string.Join(".", labels, i, labels.Length - i);
                if (rules.Exceptions.Contains(candidate))
                {
                    return i + 1;
                }

                if (rules.Rules.Contains(candidate)
                    || (i + 1 < labels.Length && rules.Wildcards.Contains(string.Join(".", labels, i + 1, labels.Length - i - 1))))
                {
                    return i;
                }
            }

            return labels.Length - 1;
        }

        private static void AddRule(HashSet<string> set, string rule)
        {
            var ascii = ToAscii(rule);
            if (ascii != null)
            {
                set.Add(ascii);
            }
        }

        /// <summary>
        /// The lower-case ASCII (punycode) form, so the list's Unicode rules compare with hosts;
        /// null for a name that is not a valid host name.
        /// </summary>
        private static string ToAscii(string name)
        {
            try
            {
                return Idn.GetAscii(name.ToLowerInvariant());
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
