/*
 * Shows a detail page for a partial vault item and provides a back command. On navigation, a
 * VaultItem parameter goes to the base's SetVaultItem; any other parameter is ignored.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;
namespace ObroRia.ViewModels.Extension.VaultItemDetail
{
    public class PartialItemDetailViewModel : PartialItemDetailViewModelBase
    {
        private RelayCommand _goBackCommand;
        public RelayCommand GoBackCommand => _goBackCommand ?? (_goBackCommand = new RelayCommand(NavigateBack));
        public PartialItemDetailViewModel(INavigationService navigationService, IFaviconService faviconService) : base(navigationService, faviconService)
        {
        }
        protected override void OnNavigatedTo(object param)
        {
            base.OnNavigatedTo(param);
            if (param is VaultItem vaultItem) SetVaultItem(vaultItem);
        }
    }
}
