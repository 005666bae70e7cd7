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

        /// <summary>
        /// A new note's metadata, created and updated now.
        /// </summary>
        public NoteItemMetadata(string hint, string name)
            : this(hint, name, DateTime.UtcNow, DateTime.UtcNow, null, null, false)
        {
        }

        /// <summary>
        /// The next version of old's metadata with a new hint and name, updated now. The
        /// multiplier is accepted from callers and not stored.
        /// </summary>
        public NoteItemMetadata(NoteItemMetadata old, string hint, string name, string multiplier = null)
            : this(hint, name, old.DateCreated, DateTime.UtcNow, old.DateFilled, old.Notes, old.IsTrashed)
        {
            foreach (var field in old.UnrecognizedFields)
            {
                UnrecognizedFields[field.Key] = field.Value;
            }
        }
    }
}
