using ObroRia.Models;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the client menu to select the entry of the given type.
    /// </summary>
    public class ShowMenuItemMessage
    {
        public MenuItemType Type { get; }

        public ShowMenuItemMessage(MenuItemType type)
        {
            Type = type;
        }
    }
}
