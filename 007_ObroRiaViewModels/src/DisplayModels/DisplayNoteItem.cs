/*
 * Shows a secure-note entry in a list. It passes name, detail and an optional header override to
 * DisplayVaultItem unchanged and adds a fixed icon path.
 */
namespace ObroRia.ViewModels.DisplayModels
{
    public class DisplayNoteItem : DisplayVaultItem
    {
        /// <summary>
        /// Every note shares the same bundled icon, so this path is a constant.
        /// </summary>
        public string FaviconFilePath => "Assets/Images/SecureNote.png";

        public DisplayNoteItem(string name, string detail)
            : base(name, detail)
        {

        }

        public DisplayNoteItem(string name, string detail, string headerOverride)
            : base(name, detail, headerOverride)
        {

        }
    }
}
