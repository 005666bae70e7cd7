/*
 * Base for a vault item whose content has been decrypted, carrying the same identity fields as the
 * encrypted form. The base constructor never sets Metadata or Content, so both are null here. Only
 * typed subclasses such as DecryptedLoginItem and DecryptedNoteItem supply them, by overriding the
 * getters.
 */
using System;
using Newtonsoft.Json;
using ObroRia.Models.JsonConverters;

namespace ObroRia.Models.VaultItems
{
    public class DecryptedVaultItem
    {
        [JsonProperty("uuid")] public string Uuid { get; }
        [JsonProperty("vaultUuid")] public string VaultUuid { get; }
        [JsonProperty("itemUuid")] public string ItemUuid { get; }
        [JsonProperty("previousUuid")] public string PreviousUuid { get; }
        [JsonProperty("keyGenerator")] public string KeyGenerator { get; }
        [JsonProperty("dateSynced")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? DateSynced { get; }
        /// <summary>
        /// Virtual and get-only, with no value assigned in this class; a subclass must override it
        /// to return anything.
        /// </summary>
        [JsonProperty("metadata")] public virtual VaultItemMetadata Metadata { get; }
        [JsonProperty("content")] public virtual DecryptedVaultItemContent Content { get; }

        public DecryptedVaultItem(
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
    }
}
