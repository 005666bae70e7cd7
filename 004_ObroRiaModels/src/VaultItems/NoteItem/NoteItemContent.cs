/*
 * Encrypted note content. It hides the base NotesField with a constant of the same value, "notes".
 */
namespace ObroRia.Models.VaultItems.NoteItem
{
    public class NoteItemContent : VaultItemContent
    {
        public NoteItemContent(EncryptedData content) : base(content) { }
        public new const string NotesField = "notes";
    }
}
