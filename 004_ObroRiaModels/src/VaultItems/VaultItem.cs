/*
 * Base for encrypted vault items. It holds identity fields, serialized metadata and content, and
 * the Name and Detail display values that IDisplayableVaultItem needs. Metadata and Content are
 * virtual with private setters that the constructor never uses, so they stay null unless a
 * subclass such as NoteItem overrides them. Matches gives a default search score that subclasses
 * may replace.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObroRia.Models.JsonConverters;

namespace ObroRia.Models.VaultItems
{
    public abstract class VaultItem : IDisplayableVaultItem
    {
        [JsonProperty("uuid")] public string Uuid { get; private set; }
        [JsonProperty("vaultUuid")] public string VaultUuid { get; private set; }
        [JsonProperty("itemUuid")] public string ItemUuid { get; private set; }
        [JsonProperty("previousUuid")] public string PreviousUuid { get; private set; }
        [JsonProperty("keyGenerator")] public string KeyGenerator { get; private set; }
        [JsonProperty("dateSynced")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? DateSynced { get; private set; }
        [JsonProperty("metadata")] public virtual VaultItemMetadata Metadata { get; private set; }
        [JsonProperty("content")] public virtual VaultItemContent Content { get; private set; }
        // The name as it should be displayed, derived from the metadata
        // Note: required from the interface
        [JsonIgnore] public virtual string Name { get { return Metadata.Name; } }
        // Note: required from the interface
        // The first line/info item used in detail views
        [JsonIgnore] public virtual string Detail { get { return Metadata.Type.Value; } }

        public VaultItem(
            string uuid, string vaultUuid, string itemUuid, string previousUuid,
            string keyGenerator, DateTime? dateSynced)
        {
            Uuid = uuid;
            VaultUuid = vaultUuid;
            ItemUuid = itemUuid;
            PreviousUuid = previousUuid;
            KeyGenerator = keyGenerator;
            DateSynced = dateSynced;
        }

        /// <summary>
        /// Default search score from the item name alone: 0 for a null query, 1 for an empty one, 3
        /// when the lowercased name starts with the lowercased query, 2 when it only contains it,
        /// and 0 otherwise. The query is matched as one string, not split into words. For the query
        /// "Bank" on the name "My bank", the name does not start with "bank" but contains it, so
        /// the result is 2.
        /// </summary>
        public virtual int Matches(string query, List<string> hostQueries = null, Func<string, string, HostMatch> matchesHost = null)
        {
            int itemMatches = 0;
            if(query == null)
            {
                return itemMatches;
            }
            if(query.Length == 0)
            {
                return 1;
            }
            query = query.ToLower();

            // With no metadata the item scores 0. A null name is treated as an empty string, so it
            // matches no non-empty query.
            if(Metadata != null)
            {
                var name = (Metadata.Name ?? string.Empty).ToLower();
                if(name.StartsWith(query))
                {
                    // The prefix check runs first and returns at once, so a prefix match scores 3
                    // and never reaches the contains check.
                    return 3;
                }
                if(name.Contains(query))
                {
                    return 2;
                }
            }

            return itemMatches;
        }
    }
}
