using System;
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.NoteItem
{
    /// <summary>
    /// Note metadata; the type is always NoteItem.
    /// </summary>
    public class NoteItemMetadata : VaultItemMetadata
    {
        [JsonProperty("hint", NullValueHandling = NullValueHandling.Ignore)]
        public string Hint { get; }

        [JsonConstructor]
        public NoteItemMetadata(
            string hint, string name, DateTime dateCreated,
            DateTime dateUpdated, DateTime? dateFilled, string notes,
            bool isTrashed) : base(name, VaultItemType.NoteItem, dateCreated, dateUpdated, dateFilled, notes, isTrashed)
        {
            // Null becomes empty so searching the hint is never null.
            Hint = hint ?? string.Empty;
        }
    }
}
