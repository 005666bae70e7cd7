/*
 * Base for decrypted content. It holds the notes and keeps every JSON key without a matching
 * property in UnrecognizedFields, which Json.NET writes back out, so unknown fields survive a read
 * and a write.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ObroRia.Models.VaultItems
{
    public abstract class DecryptedVaultItemContent
    {
        [JsonProperty("notes")] public string Notes { get; }

        [JsonExtensionData]
        protected IDictionary<string, JToken> UnrecognizedFields { get; }

        [JsonConstructor]
        public DecryptedVaultItemContent(string notes)
        {
            // Created first so the dictionary is never null, even when no extra keys are present.
            UnrecognizedFields = new Dictionary<string, JToken>();
            Notes = notes;
        }
    }
}
