using ObroRia.Models.VaultItems;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the client window and edit the item.
    /// </summary>
    public class EditVaultItemMessage
    {
        public VaultItem Item { get; }

        public EditVaultItemMessage(VaultItem item)
        {
            Item = item;
        }
    }
}
