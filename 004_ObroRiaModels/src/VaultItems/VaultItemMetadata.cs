/*
 * Metadata shared by every vault item kind: name, type, dates, notes and trash flag, with dates
 * converted by UnixDateTimeConverter. JSON keys that match no property land in UnrecognizedFields
 * through JsonExtensionData, and Json.NET writes them back, so unknown fields survive a round
 * trip. The constructor fills every value and caps the notes at 1000 characters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroRia.Models.JsonConverters;

namespace ObroRia.Models.VaultItems
{
    public class VaultItemMetadata
    {
        [JsonProperty("name")] public string Name { get; private set; }
        [JsonProperty("type")]
        [JsonConverter(typeof(VaultItemTypeConverter))]
        public VaultItemType Type { get; private set; }
        [JsonProperty("dateCreated")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateCreated { get; private set; }
        [JsonProperty("dateUpdated")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateUpdated { get; private set; }
        [JsonProperty("dateFilled", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? DateFilled { get; }
        [JsonProperty("notes", NullValueHandling = NullValueHandling.Ignore)]
        public string Notes { get; private set; }
        [JsonProperty("trash")] public bool IsTrashed { get; private set; }

        /// <summary>
        /// Protected internal, so code in the same assembly, such as NoteItemMetadata's copy
        /// constructor, can read another instance's extra fields.
        /// </summary>
        [JsonExtensionData]
        protected internal IDictionary<string, JToken> UnrecognizedFields { get; }

        public VaultItemMetadata(
            string name, VaultItemType type, DateTime dateCreated, DateTime dateUpdated,
            DateTime? dateFilled = null, string notes = null, bool isTrashed = false)
        {
            // Created first so the dictionary is never null, even when there are no extra keys.
            UnrecognizedFields = new Dictionary<string, JToken>();

            Name = name;
            Type = type;
            DateCreated = dateCreated;
            DateUpdated = dateUpdated;
            DateFilled = dateFilled;
            Notes = notes;
            IsTrashed = isTrashed;
            // Notes longer than 1000 characters are cut to their first 1000, so a 1200-character
            // note keeps 1000. Null notes stay null, because the null-conditional comparison
            // evaluates to false.
            if(Notes?.Length > 1000)
            {
                Notes = Notes.Substring(0, 1000);
            }
        }
    }
}
