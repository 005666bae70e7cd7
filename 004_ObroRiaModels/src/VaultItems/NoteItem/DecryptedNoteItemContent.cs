/*
 * Note content after decryption. The copy constructor makes a new instance, optionally with new
 * notes, while keeping the source's unrecognized JSON fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObroRia.Models.VaultItems.NoteItem
{
    public class DecryptedNoteItemContent : DecryptedVaultItemContent
    {
        [JsonConstructor]
        public DecryptedNoteItemContent(string notes) : base(notes) { }

        /// <summary>
        /// A null notes argument keeps c.Notes, so this constructor cannot clear the notes to null.
        /// For example, passing "x" gives Notes "x", while passing null keeps the old text.
        /// </summary>
        public DecryptedNoteItemContent(DecryptedNoteItemContent c, string notes = null) : this(notes ?? c.Notes)
        {
            // copy up unrecognized fields, because protected
            foreach(var kvp in c.UnrecognizedFields)
            {
                // The new dictionary starts empty, so Add never meets a duplicate key.
                UnrecognizedFields.Add(kvp.Key, kvp.Value);
            }
        }
    }
}
