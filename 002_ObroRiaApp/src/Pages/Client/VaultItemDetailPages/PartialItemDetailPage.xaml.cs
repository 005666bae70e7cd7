/*
 * Hosts a partial vault item view. SetItem passes the item straight to the view model, which must
 * already be the page's DataContext as a PartialItemDetailViewModel, or the call throws.
 */
using System.Windows.Controls;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Client.VaultItemDetail;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public partial class PartialItemDetailPage : Page
    {
        private PartialItemDetailViewModel ViewModel => DataContext as PartialItemDetailViewModel;

        public PartialItemDetailPage()
        {
            InitializeComponent();
        }

        public void SetItem(VaultItem item)
        {
            ViewModel.SetVaultItem(item);
        }
    }
}
