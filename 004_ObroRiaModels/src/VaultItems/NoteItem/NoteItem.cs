/*
 * An encrypted note item whose typed NoteMetadata and NoteContent back the base Metadata and
 * Content overrides. Detail shows the last update date rather than the item type. Matches scores
 * notes word by word over both the name and the hint, whereas the base class checks only the name
 * against the whole query.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObroRia.Models.JsonConverters;

namespace ObroRia.Models.VaultItems.NoteItem
{
    public class NoteItem : VaultItem
    {
        [JsonIgnore] public NoteItemMetadata NoteMetadata { get; }
        public override VaultItemMetadata Metadata { get { return NoteMetadata; } }
        [JsonIgnore] public NoteItemContent NoteContent { get; }
        public override VaultItemContent Content { get { return NoteContent; } }
        // The first line/info item used in detail views
        [JsonIgnore] public override string Detail { get { return NoteMetadata.DateUpdated.ToString("MMMM d, yyyy 'at' h:mm tt"); } }

        [JsonConstructor]
        public NoteItem(
            string uuid, string vaultUuid, string itemUuid, string previousUuid,
            string keyGenerator, DateTime? dateSynced,
            NoteItemMetadata metadata, NoteItemContent content)
                : base(
                    uuid, vaultUuid, itemUuid, previousUuid,
                    keyGenerator, dateSynced)
        {
            NoteMetadata = metadata;
            NoteContent = content;
        }

        /// <summary>
        /// Convenience form for an item that has not been synced yet; DateSynced is passed as null.
        /// </summary>
        public NoteItem(
            string uuid, string vaultUuid, string itemUuid, string previousUuid,
            string keyGenerator,
            NoteItemMetadata metadata, NoteItemContent content)
                : this(
                    uuid, vaultUuid, itemUuid, previousUuid,
                    keyGenerator, null,
                    metadata, content)
        { }

        /// <summary>
        /// Scores each whitespace-separated word of the query: a name prefix adds 3, otherwise a
        /// name substring adds 2, and a hint substring adds 2 more. Any word that adds nothing
        /// makes the whole result 0. For "shop list" on the name "Shopping" with the hint "weekly
        /// list", "shop" gives 3 and "list" gives 2, for a total of 5. Requires NoteMetadata and
        /// its Name to be non-null. Hint is never null, because NoteItemMetadata stores an empty
        /// string for a null hint.
        /// </summary>
        public override int Matches(string query, List<string> hostQueries = null, Func<string, string, HostMatch> matchesHost = null)
        {
            if (query == null)
            {
                return 0;
            }

            // An empty query scores 1 for every note, the same as in the base class.
            if (query == string.Empty)
            {
                return 1;
            }

            int itemMatches = 0;
            // Splitting with a null separator array breaks on any whitespace and drops empty
            // pieces. A query made only of spaces therefore leaves no words, and the method
            // returns 0.
            var queryBits = query.ToLower().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            foreach (var bit in queryBits)
            {
                int before = itemMatches;

                if (NoteMetadata.Name.ToLower().StartsWith(bit))
                {
                    itemMatches += 3;
                }
                else if (NoteMetadata.Name.ToLower().Contains(bit))
                {
                    itemMatches += 2;
                }

                if (NoteMetadata.Hint.ToLower().Contains(bit))
                {
                    itemMatches += 2;
                }

                // Every word must match somewhere. One unmatched word rejects the item, even if
                // other words scored.
                if (before == itemMatches)
                {
                    return 0;
                }
            }

            return itemMatches;
        }
    }
}
