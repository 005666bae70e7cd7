/*
 * Unlock view model for the verification code window. It passes a null navigation service to the
 * shared unlock base and overrides all three navigation hooks with empty bodies. As a result,
 * unlocking, soft logout and login move nowhere from this view model.
 */
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Client;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Verification
{
    public class UnlockVaultViewModel : UnlockVaultViewModelBase
    {
        /// <summary>
        /// Tells the base which window this unlock screen belongs to.
        /// </summary>
        protected override WindowType WindowType => WindowType.VerificationCode;

        public UnlockVaultViewModel(
            IVaultService vaultService,
            IAccountInfoService accountInfoService,
            IAuthenticationService authenticationService,
            IApiClientService apiClientService,
            IDiagnosticService diagnostics) : base(
                null,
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
        }

        protected override void LoginNavigation(object parameter = null)
        {
        }
    }
}
