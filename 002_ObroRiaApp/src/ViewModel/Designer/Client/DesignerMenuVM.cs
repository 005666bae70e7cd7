/*
 * Builds two fixed menu lists, six entries for the top and two for the bottom. Each entry pairs a
 * MenuItemType with its label.
 */
using System.Collections.ObjectModel;
using ObroRia.Models;


namespace ObroRia.App.ViewModel.Designer.Client
{
    internal class DesignerMenuVM
    {
        public ObservableCollection<MenuItem> TopMenuItems { get; set; }
        public ObservableCollection<MenuItem> BottomMenuItems { get; set; }

        public DesignerMenuVM()
        {
            // Entries stay in the order listed, which is the order a bound list shows them in.
            TopMenuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem(MenuItemType.AllItems, "All Items"),
                new MenuItem(MenuItemType.LoginItem, "Logins"),
                new MenuItem(MenuItemType.SecureNote, "Secure Notes"),
                new MenuItem(MenuItemType.CreditCard, "Credit Cards"),
                new MenuItem(MenuItemType.Autofill, "Autofills"),
                new MenuItem(MenuItemType.Trash, "Trash")
            };

            BottomMenuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem(MenuItemType.Lock, "Lock"),
                new MenuItem(MenuItemType.Settings, "Settings")
            };
        }
    }
}
