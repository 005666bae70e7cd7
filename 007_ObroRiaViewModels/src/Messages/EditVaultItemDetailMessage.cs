using ObroRia.Models.VaultItems;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the client detail view of the item's type to show the item in edit mode.
    /// </summary>
    public class EditVaultItemDetailMessage
    {
        public VaultItem Item { get; }

        public EditVaultItemDetailMessage(VaultItem item)
        {
            Item = item;
        }
    }
}
