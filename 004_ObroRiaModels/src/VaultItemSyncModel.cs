/*
 * A sync listing in which VaultSyncList splits entries into live items and deleted items. Each
 * entry names an item by uuid and itemUuid. Properties are get-only, so Json.NET fills them only
 * through the constructors marked JsonConstructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObroRia.Models
{
    public class VaultSyncEntry
    {
        [JsonProperty(PropertyName="uuid")] public string Uuid { get; }
        [JsonProperty(PropertyName="itemUuid")] public string ItemUuid { get; }
        /// <summary>
        /// Null when the entry was built with the two-argument constructor. The property has no
        /// NullValueHandling setting, so a null value is written as null rather than omitted.
        /// </summary>
        [JsonProperty(PropertyName="shouldBeRevealed")] public bool? ShouldBeRevealed { get; }


        public VaultSyncEntry(string uuid, string itemUuid) : this(uuid, itemUuid, null) { }

        [JsonConstructor]
        public VaultSyncEntry(string uuid, string itemUuid, bool? shouldBeRevealed)
        {
            Uuid = uuid;
            ItemUuid = itemUuid;
            ShouldBeRevealed = shouldBeRevealed;
        }
    }

    public class VaultSyncList
    {
        /// <summary>
        /// Either list is null when its key is missing from the JSON; nothing here replaces it with
        /// an empty list.
        /// </summary>
        [JsonProperty("vaultItems")] public List<VaultSyncEntry> VaultItems { get; private set; }
        [JsonProperty("deletedVaultItems")] public List<VaultSyncEntry> DeletedVaultItems { get; private set; }

        [JsonConstructor]
        public VaultSyncList(List<VaultSyncEntry> vaultItems, List<VaultSyncEntry> deletedVaultItems)
        {
            VaultItems = vaultItems;
            DeletedVaultItems = deletedVaultItems;
        }
    }
}
