/*
 * Gives the extension's login list view a fixed title and a two-entry list.
 * DesignerSearchResultsVM builds on this class.
 */
using System.Collections.ObjectModel;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerVaultItemListVM
    {
        public ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>> Items { get; set; }

        public string Title => "Login Items";

        public DesignerVaultItemListVM()
        {
            // Both entries wrap a DisplayLoginItem with item null, so no VaultItem stands behind
            // them. Subclasses can replace this collection through the public setter.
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
        }
    }
}
