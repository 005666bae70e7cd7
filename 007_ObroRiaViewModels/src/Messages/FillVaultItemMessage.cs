using ObroRia.Models.VaultItems;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to fill the item into the browser; OpenAndFill opens the item's site first.
    /// </summary>
    public class FillVaultItemMessage
    {
        public VaultItem Item { get; }

        public bool OpenAndFill { get; }

        public FillVaultItemMessage(VaultItem item, bool openAndFill)
        {
            Item = item;
            OpenAndFill = openAndFill;
        }
    }
}
