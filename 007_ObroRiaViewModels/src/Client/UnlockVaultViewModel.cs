using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Client;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// Unlock screen of the client window: it opens the home page once unlocked and the soft
    /// login page when the session has to be signed in again.
    /// </summary>
    public class UnlockVaultViewModel : UnlockVaultViewModelBase
    {
        protected override WindowType WindowType => WindowType.Main;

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
            Navigate<HomePageViewModel>(parameter);
        }

        protected override void SoftLogoutNavigation(object parameter = null)
        {
            ResetState();
            Navigate<SoftLoginViewModel>(parameter);
        }

        /// <summary>
        /// A full logout closes the client window and shows onboarding (the app does that on
        /// LoggedOut), so only the state is reset here.
        /// </summary>
        protected override void LoginNavigation(object parameter = null)
        {
            ResetState();
        }
    }
}
