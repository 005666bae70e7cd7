/*
 * Supplies the item list, the add-new menu and the sort choices for a vault item list view, all
 * filled once by the constructor. Items pairs each DisplayLoginItem with a null VaultItem, so only
 * the display side carries data.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.Comparers;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.App.ViewModel.Designer.Client
{
    internal class DesignerVaultItemListVM
    {
        public ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>> Items { get; set; }
        public ObservableCollection<MenuItem> AddNewItems { get; set; }

        public ObservableCollection<SortByItem> SortByItems { get; }

        /// <summary>
        /// Index 0 picks the first SortByItems entry, A to Z. SelectedIndex 0 picks the first entry
        /// of Items.
        /// </summary>
        public int SortByIndex => 0;
        public int SelectedIndex => 0;

        public DesignerVaultItemListVM()
        {
            Items = new ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>>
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
            AddNewItems = new ObservableCollection<MenuItem>
            {
                new MenuItem(MenuItemType.Autofill, "Autofill"),
                new MenuItem(MenuItemType.CreditCard, "Credit Card"),
                new MenuItem(MenuItemType.SecureNote, "Secure Note"),
                new MenuItem(MenuItemType.LoginItem, "Login")
            };

            // SortByItems is get-only and assigned here once. Its labels come from the ViewModels
            // string resources, not literal text.
            SortByItems = new ObservableCollection<SortByItem>
            {
                new SortByItem(ObroRia.ViewModels.Resources.Strings.A_Z, VaultItemSortType.AtoZ),
                new SortByItem(ObroRia.ViewModels.Resources.Strings.Z_A, VaultItemSortType.ZtoA)
            };
        }
    }
}
