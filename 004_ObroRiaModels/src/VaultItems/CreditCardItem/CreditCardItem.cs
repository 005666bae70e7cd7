/*
 * Represents an encrypted credit card entry. It keeps typed metadata and encrypted content,
 * exposes them through the VaultItem overrides, and uses the hint as the detail text. Matches
 * scores the card against a search: each whitespace-separated term must hit the name, card type or
 * hint, and the points add up to a relevance score. Host queries play no part for cards.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.CreditCardItem
{
    public class CreditCardItem : VaultItem
    {
        /// <summary>
        /// JsonIgnore keeps this typed view out of JSON. Metadata returns this same object.
        /// </summary>
        [JsonIgnore]
        public CreditCardMetadata CreditCardMetadata { get; }

        public override VaultItemMetadata Metadata => CreditCardMetadata;

        [JsonIgnore]
        public CreditCardContent CreditCardContent { get; }

        public override VaultItemContent Content => CreditCardContent;

        [JsonIgnore]
        public override string Detail => CreditCardMetadata.Hint;

        public CreditCardItem(
            string uuid,
            string vaultUuid,
            string itemUuid,
            string previousUuid,
            string keyGenerator,
            DateTime? dateSynced,
            CreditCardMetadata metadata,
            CreditCardContent content)
            : base(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced)
        {
            CreditCardMetadata = metadata;
            CreditCardContent = content;
        }

        /// <summary>
        /// Builds an item that has not been synced yet, leaving dateSynced null.
        /// </summary>
        public CreditCardItem(
            string uuid,
            string vaultUuid,
            string itemUuid,
            string previousUuid,
            string keyGenerator,
            CreditCardMetadata metadata,
            CreditCardContent content)
            : this(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, null, metadata, content)
        {
        }

        public override int Matches(string query, List<string> hostQueries = null, Func<string, string, HostMatch> matchesHost = null)
        {
            if (query == null)
            {
                return 0;
            }

            // An empty query matches every card with the lowest positive score.
            if (query == string.Empty)
            {
                return 1;
            }

            int matchCount = 0;
            // An empty separator array makes Split break on whitespace, and RemoveEmptyEntries
            // drops the gaps left by runs of spaces. Fields are lowercased before comparison,
            // while q is used as given.
            string[] separatedQueries = query.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string q in separatedQueries)
            {
                int previousCount = matchCount;
                // Example with no card type: a card named "My Card" with hint "4321" and the query
                // "card 43". "card" is inside the name for 2 points, and "43" is in the hint for 2
                // more, giving 4.
                if (CreditCardMetadata.Name != null && CreditCardMetadata.Name.ToLower().StartsWith(q))
                {
                    matchCount += 3;
                }
                else if (CreditCardMetadata.Name != null && CreditCardMetadata.Name.ToLower().Contains(q))
                {
                    matchCount += 2;
                }

                if (CreditCardMetadata.CardTypeName != null && CreditCardMetadata.CardTypeName.ToLower().Contains(q))
                {
                    matchCount += 2;
                }

                if (CreditCardMetadata.Hint != null && CreditCardMetadata.Hint.ToLower().Contains(q))
                {
                    matchCount += 2;
                }

                // A term that adds nothing fails the whole query, so every term has to match
                // somewhere.
                if (previousCount == matchCount)
                {
                    return 0;
                }
            }

            return matchCount;
        }
    }
}
