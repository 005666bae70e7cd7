namespace ObroRia.Models
{
    /// <summary>
    /// A menu entry pairing its kind with a localized label.
    /// </summary>
    public class MenuItem
    {
        public MenuItemType Type { get; private set; }
        // A display name used to display the menu option - localized
        public string DisplayName { get; private set; }

        public MenuItem(MenuItemType type, string displayName)
        {
            Type = type;
            DisplayName = displayName;
        }
    }
}
