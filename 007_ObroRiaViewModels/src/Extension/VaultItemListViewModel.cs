using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Extension
{
    /// <summary>
    /// An item list of the extension popup that the popup's search box drives; selecting an item
    /// fills it or shows it, as on the widget's list page.
    /// </summary>
    public class VaultItemListViewModel : Widget.MainPageViewModel
    {
        private RelayCommand<string> _searchCommand;
        private RelayCommand _clearSearchCommand;

        public RelayCommand<string> SearchCommand => _searchCommand ?? (_searchCommand = new RelayCommand<string>(Search));

        public RelayCommand ClearSearchCommand => _clearSearchCommand ?? (_clearSearchCommand = new RelayCommand(() => Search(null)));

        public VaultItemListViewModel(INavigationService navigationService,
            IVaultService vaultService,
            IVaultItemInteractor vaultItemInteractor,
            IFaviconService faviconService,
            IHostResolverService hostResolver,
            IVaultItemService vaultItemService)
            : base(vaultService, navigationService, vaultItemInteractor, faviconService, hostResolver, vaultItemService)
        {
        }

        /// <summary>
        /// Searches all items that are not in the trash.
        /// </summary>
        protected virtual void Search(string query)
        {
            SetSearchQuery(query ?? "", null, false);
        }
    }
}
