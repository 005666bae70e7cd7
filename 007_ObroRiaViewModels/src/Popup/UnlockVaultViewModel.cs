using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Client;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Popup
{
    /// <summary>
    /// Unlock view of the popup that asks for the master password before an action queued by the
    /// extension runs; the app runs that action once the vault unlocks, so there is nowhere to
    /// navigate.
    /// </summary>
    public class UnlockVaultViewModel : UnlockVaultViewModelBase
    {
        protected override WindowType WindowType => WindowType.Popup;

        public UnlockVaultViewModel(
            INavigationService navigationService,
            IVaultService vaultService,
            IAccountInfoService accountInfoService,
            IAuthenticationService authenticationService,
            IApiClientService apiClientService,
            IDiagnosticService diagnostics) : base(
                navigationService,
                vaultService,
                accountInfoService,
                authenticationService,
                apiClientService,
                diagnostics)
        {
        }

        protected override void UnlockNavigation(object parameter = null)
        {
        }

        protected override void SoftLogoutNavigation(object parameter = null)
        {
            ResetState();
        }

        protected override void LoginNavigation(object parameter = null)
        {
            ResetState();
        }
    }
}
