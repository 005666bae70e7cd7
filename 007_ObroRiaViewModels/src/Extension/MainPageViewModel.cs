using GalaSoft.MvvmLight.Views;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Extension
{
    /// <summary>
    /// The extension popup's item list; it behaves as the widget's list page does.
    /// </summary>
    public class MainPageViewModel : Widget.MainPageViewModel
    {
        public MainPageViewModel(INavigationService navigationService,
            IVaultService vaultService,
            IVaultItemService vaultItemService,
            IVaultItemInteractor vaultItemInteractor,
            IFaviconService faviconService,
            IHostResolverService hostResolver)
            : base(vaultService, navigationService, vaultItemInteractor, faviconService, hostResolver, vaultItemService)
        {
        }
    }
}
