/*
 * A decrypted note item built the same way. Its typed NoteMetadata and NoteContent back the base
 * Metadata and Content overrides, and Json.NET ignores them under their own names. The JSON
 * constructor takes every field. The other constructor copies identity fields and NoteMetadata
 * from an encrypted NoteItem and pairs them with decrypted content.
 */
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.NoteItem
{
    public class DecryptedNoteItem : DecryptedVaultItem
    {
        [JsonIgnore] public NoteItemMetadata NoteMetadata { get; }
        public override VaultItemMetadata Metadata { get { return NoteMetadata;} }
        [JsonIgnore] public DecryptedNoteItemContent NoteContent { get; }
        public override DecryptedVaultItemContent Content { get { return NoteContent; } }

        [JsonConstructor]
        public DecryptedNoteItem(
            string uuid,
            string vaultUuid,
            string itemUuid,
            string previousUuid,
            string keyGenerator,
            System.DateTime? dateSynced,
            NoteItemMetadata metadata,
            DecryptedNoteItemContent content) : base(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced)
        {
            NoteMetadata = metadata;
            NoteContent = content;
        }

        /// <summary>
        /// Requires item to be non-null. Its DateSynced and PreviousUuid carry over unchanged, so
        /// the result describes the same stored version.
        /// </summary>
        public DecryptedNoteItem(NoteItem item, DecryptedNoteItemContent content)
            : base(item.Uuid, item.VaultUuid, item.ItemUuid, item.PreviousUuid, item.KeyGenerator, item.DateSynced)
        {
            NoteMetadata = item.NoteMetadata;
            NoteContent = content;
        }
    }
}
