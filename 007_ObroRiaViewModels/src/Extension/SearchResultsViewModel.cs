/*
 * Narrows the shared vault item list search so that a null or empty query empties the results
 * instead of running a search. Any other query goes to the base search unchanged.
 */
using GalaSoft.MvvmLight.Views;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Extension
{
    public class SearchResultsViewModel : VaultItemListViewModel
    {
        /// <summary>
        /// Every service is passed straight to the base list, in the base constructor's parameter
        /// order.
        /// </summary>
        public SearchResultsViewModel(INavigationService navigationService,
            IVaultService vaultService,
            IVaultItemService vaultItemService,
            IVaultItemInteractor vaultItemInteractor,
            IFaviconService faviconService,
            IHostResolverService hostResolver)
            : base(navigationService, vaultService, vaultItemInteractor, faviconService, hostResolver, vaultItemService)
        {
        }

        protected override void Search(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                Clear();
                return;
            }

            base.Search(query);
        }
    }
}
