/*
 * Code-behind for the vault item list that forwards two button actions to the view model: a detail
 * request for the clicked row's item, and the import-logins handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Extension;

namespace ObroRia.App.Pages.Extension
{
    public partial class VaultItemListPage : Page
    {
        private VaultItemListViewModel ViewModel => DataContext as VaultItemListViewModel;

        public VaultItemListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles a routed command, so the item comes from the DataContext of the originating
        /// Button; a DataContext of another type passes null to ShowDetailCommand.
        /// </summary>
        private void InfoButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is Button button)
            {
                var item = button.DataContext as DisplayDataItem<DisplayVaultItem, VaultItem>;
                ViewModel.ShowDetailCommand.Execute(item);
            }
        }

        private void ImportLoginsButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.HandleImportLogins();
        }
    }
}
