using ObroRia.Models.VaultItems;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the client item list to select the item, which shows it in the detail pane.
    /// </summary>
    public class SelectVaultItemMessage
    {
        public VaultItem Item { get; }

        public SelectVaultItemMessage(VaultItem item)
        {
            Item = item;
        }
    }
}
