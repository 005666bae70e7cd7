/*
 * Drives the extension's unlock screen and keeps a search query that arrives before the vault is
 * unlocked. The query comes either from a SetQueryMessage or from a string navigation parameter,
 * and whichever arrives later wins. Once unlocking succeeds, the query is forwarded to the home
 * page. Soft logout, login navigation and leaving the page each call ResetState.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Client;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Extension
{
    public class UnlockVaultViewModel : UnlockVaultViewModelBase
    {
        public string PendingQuery { get; set; }

        protected override WindowType WindowType => WindowType.Extension;

        public UnlockVaultViewModel(INavigationService navigationService,
            IVaultService vaultService,
            IAccountInfoService accountInfoService,
            IAuthenticationService authenticationService,
            IApiClientService apiClientService,
            IDiagnosticService diagnostics)
            : base(navigationService,
                vaultService,
                accountInfoService,
                authenticationService,
                apiClientService,
                diagnostics)
        {
            // Registering in the constructor means queries sent while this page is not being shown
            // are still captured.
            MessengerInstance.Register<SetQueryMessage>(this, HandleSetQueryMessage);
        }

        private void HandleSetQueryMessage(SetQueryMessage m)
        {
            PendingQuery = m.Query;
        }

        protected override void OnNavigatedTo(object param)
        {
            if (param != null)
            {
                // Only a string parameter is taken as a query; a parameter of any other type
                // leaves PendingQuery as it was.
                switch (param)
                {
                    case string query:
                        PendingQuery = query;
                        break;
                }
            }
        }

        protected override void UnlockNavigation(object parameter = null)
        {
            Navigate<HomePageViewModel>(PendingQuery);
        }

        protected override void SoftLogoutNavigation(object parameter = null)
        {
            ResetState();
            // Besides resetting, a soft logout asks for the thick client to be shown through the
            // default messenger.
            Messenger.Default.Send(new ShowThickClientMessage());
        }

        protected override void LoginNavigation(object parameter = null)
        {
            ResetState();
        }

        protected override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            ResetState();
        }
    }
}
