using ObroRia.Models;

namespace ObroRia.ViewModels.Messages.CreateVaultItem
{
    /// <summary>
    /// Asks the app to open the client window and start a new item of the given type.
    /// </summary>
    public class CreateVaultItemMessage
    {
        public MenuItemType Type { get; }

        public CreateVaultItemMessage(MenuItemType type)
        {
            Type = type;
        }
    }
}
