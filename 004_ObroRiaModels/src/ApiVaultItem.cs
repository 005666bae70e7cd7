/*
 * Holds one vault item in the form exchanged as JSON, with metadata and encrypted content kept as
 * plain strings rather than parsed objects. Every property has a private setter and is filled once
 * by the constructor, which the JsonConstructor attribute makes Json.NET use when reading.
 * Properties marked NullValueHandling.Ignore are left out of written JSON when they are null.
 */
using System;
using Newtonsoft.Json;
using ObroRia.Models.JsonConverters;
using ObroRia.Models.VaultItems;

namespace ObroRia.Models
{
    public class ApiVaultItem
    {
        [JsonProperty("uuid", NullValueHandling = NullValueHandling.Ignore)]
        public string Uuid { get; private set; }
        [JsonProperty("vaultUuid")]
        public string VaultUuid { get; private set; }
        [JsonProperty("itemUuid", NullValueHandling = NullValueHandling.Ignore)]
        public string ItemUuid { get; private set; }
        [JsonProperty("previousUuid", NullValueHandling = NullValueHandling.Ignore)]
        public string PreviousUuid { get; private set; }
        [JsonProperty("keyGenerator")]
        public string KeyGenerator { get; private set; }
        /// <summary>
        /// Read and written through UnixDateTimeConverter; null means the item carries no sync
        /// time, and the property is then omitted from written JSON.
        /// </summary>
        [JsonProperty("dateSynced", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? DateSynced { get; private set; }
        [JsonProperty("metadata")]
        public string Metadata { get; private set; }
        [JsonProperty("encryptedContent", NullValueHandling = NullValueHandling.Ignore)]
        public string Content { get; private set; }

        [JsonConstructor]
        public ApiVaultItem(
            string uuid, string vaultUuid, string itemUuid, string previousUuid,
            string keyGenerator, DateTime? dateSynced, string metadata, string content)
        {
            Uuid = uuid;
            VaultUuid = vaultUuid;
            ItemUuid = itemUuid;
            PreviousUuid = previousUuid;
            KeyGenerator = keyGenerator;
            DateSynced = dateSynced;
            Metadata = metadata;
            // An empty content string becomes null, so "encryptedContent" is dropped from written
            // JSON instead of appearing as an empty string. For example, content "" gives Content
            // null, while "abc" is kept as is.
            Content = string.IsNullOrEmpty(content) ? null : content;
        }
    }
}
