/*
 * Fills a three-entry menu and a two-entry item list in the constructor.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerMainVM
    {
        public ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>> Items { get; set; }

        public ObservableCollection<MenuItem> MenuItems { get; set; }

        public DesignerMainVM()
        {
            // Menu order is favorites, logins, then the generator, and a bound list shows them in
            // this order.
            MenuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem(MenuItemType.Favorites, "Favorites"),
                new MenuItem(MenuItemType.LoginItem, "Logins"),
                new MenuItem(MenuItemType.Generator, "Password Generator")
            };
            // Each entry wraps a DisplayLoginItem with item null, so no VaultItem stands behind
            // it. The two entries differ only in login and colour.
            Items =
                new ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>>()
                {
                    new DisplayDataItem<DisplayVaultItem, VaultItem>
                    (
                        vaultItem:new DisplayLoginItem("Gmail", "casey.morgan@mail.example", "#3F51B5", "G", null), 
                        item:null
                    ),
                    new DisplayDataItem<DisplayVaultItem, VaultItem>
                    (
                        vaultItem:new DisplayLoginItem("Gmail", "jordan.lee@mail.example", "#7295A6", "G", null), 
                        item:null
                    )
                };
        }
    }
}
