/*
 * Unlock screen for the widget. It remembers the parameter it was opened with, and when the base
 * calls UnlockNavigation it opens the main page with that parameter, so the original search
 * carries over. Soft logout broadcasts a message to show the full client through the default
 * messenger, and login has no navigation.
 */
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Client;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.ViewModels.Messages;

namespace ObroRia.ViewModels.Widget
{
    public class UnlockVaultViewModel : UnlockVaultViewModelBase
    {
        private object PendingQuery { get; set; }
        protected override WindowType WindowType => WindowType.Widget;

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

        /// <summary>
        /// Does not call the base hook; it only keeps the parameter, which may be null or a query.
        /// </summary>
        protected override void OnNavigatedTo(object param)
        {
            PendingQuery = param;
        }

        protected override void UnlockNavigation(object parameter = null)
        {
            // The parameter argument is ignored in favour of PendingQuery.
            Navigate<MainPageViewModel>(PendingQuery);
        }

        protected override void SoftLogoutNavigation(object parameter = null)
        {
            var message = new ShowThickClientMessage();
            // Sent through the global Messenger.Default rather than the instance messenger.
            Messenger.Default.Send(message);
        }

        protected override void LoginNavigation(object parameter = null)
        {
        }
    }
}
