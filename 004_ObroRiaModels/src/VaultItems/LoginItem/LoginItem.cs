/*
 * Represents an encrypted login entry. It exposes typed metadata and encrypted content through the
 * VaultItem overrides and uses the username as detail text. Matches ranks the login for a search:
 * given host queries and a matcher, it first tries the login, website and frame URLs against them
 * and returns the host rank if any match. Otherwise it scores each whitespace-separated term
 * against the name, website and username, and every term must hit. GetMatchingHost reports which
 * query host the login matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.LoginItem
{
    public class LoginItem : VaultItem
    {
        [JsonIgnore]
        public LoginItemMetadata LoginMetadata { get; }

        public override VaultItemMetadata Metadata => LoginMetadata;

        [JsonIgnore]
        public LoginItemContent LoginContent { get; }

        public override VaultItemContent Content => LoginContent;

        [JsonIgnore]
        public override string Detail => LoginMetadata.Username;

        [JsonConstructor]
        public LoginItem(
            string uuid,
            string vaultUuid,
            string itemUuid,
            string previousUuid,
            string keyGenerator,
            DateTime? dateSynced,
            LoginItemMetadata metadata,
            LoginItemContent content)
            : base(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced)
        {
            LoginMetadata = metadata;
            LoginContent = content;
        }

        public LoginItem(
            string uuid,
            string vaultUuid,
            string itemUuid,
            string previousUuid,
            string keyGenerator,
            LoginItemMetadata metadata,
            LoginItemContent content)
            : this(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, null, metadata, content)
        {
        }

        public override int Matches(string query, List<string> hostQueries = null, Func<string, string, HostMatch> matchesHost = null)
        {
            // Host matching takes precedence over text: a positive host rank is returned without
            // looking at query at all.
            if (hostQueries != null
                && hostQueries.Count > 0
                && matchesHost != null)
            {
                int hostMatches = MatchesHosts(hostQueries, matchesHost);
                if (hostMatches > 0)
                {
                    return hostMatches;
                }
            }

            if (query == null)
            {
                return 0;
            }

            // An empty query matches every login with a score of 1.
            if (query == string.Empty)
            {
                return 1;
            }

            int matchCount = 0;
            // Points per term: 3 for a name prefix, otherwise 2 for a name substring, 2 for the
            // website, 1 for the username. Example: "gi" against name "GitHub" and website
            // "github.com" gives 3 + 2 = 5.
            string[] separatedQueries = query.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string q in separatedQueries)
            {
                int previousCount = matchCount;
                if (LoginMetadata.Name != null && LoginMetadata.Name.ToLower().StartsWith(q))
                {
                    matchCount += 3;
                }
                else if (LoginMetadata.Name != null && LoginMetadata.Name.ToLower().Contains(q))
                {
                    matchCount += 2;
                }

                if (LoginMetadata.Website != null && LoginMetadata.Website.ToLower().Contains(q))
                {
                    matchCount += 2;
                }

                if (LoginMetadata.Username != null && LoginMetadata.Username.ToLower().Contains(q))
                {
                    matchCount += 1;
                }

                // A term that adds nothing rejects the whole login.
                if (previousCount == matchCount)
                {
                    return 0;
                }
            }

            return matchCount;
        }

        private int MatchesHosts(List<string> hosts, Func<string, string, HostMatch> matchesHost)
        {
            // Candidate hosts in priority order. Any of them may be null, and matchesHost is still
            // called with those nulls.
            string[] itemHosts =
            {
                LoginMetadata.LoginUrl?.ToLower(),
                LoginMetadata.Website?.ToLower(),
                LoginMetadata.FrameUrl?.ToLower()
            };

            // Query hosts are tried in list order. The first one that any candidate matches
            // decides the result, even if a later query would rank higher.
            foreach (string host in hosts)
            {
                string itemHost = itemHosts.FirstOrDefault(
                    h => matchesHost(h, host).IsMatch());

                // A match on a null or empty candidate is not used, and the loop moves on to the
                // next query host.
                if (!string.IsNullOrEmpty(itemHost))
                {
                    // The matcher is called again to get the rank of the pair that was found.
                    return matchesHost(itemHost, host).GetRank();
                }
            }

            // Reached when no query host matched any candidate.
            return HostMatch.No.GetRank();
        }

        public string GetMatchingHost(List<string> hosts, Func<string, string, HostMatch> matchesHost)
        {
            string[] itemHosts =
            {
                LoginMetadata.LoginUrl?.ToLower(),
                LoginMetadata.Website?.ToLower(),
                LoginMetadata.FrameUrl?.ToLower()
            };

            // Returns the first query host that any of the three URLs matches, or null if none
            // does. Here the query host is the matcher's first argument and the item host its
            // second; MatchesHosts passes them the other way round.
            return hosts.FirstOrDefault(h => itemHosts.Any(
                itemHost => matchesHost(h, itemHost).IsMatch()));
        }
    }
}
