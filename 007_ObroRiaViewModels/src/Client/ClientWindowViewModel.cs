using System;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// The client window: it opens the first page for the vault and session state, returns to the
    /// unlock page when the vault locks and to the soft login page after a soft logout, and passes
    /// the app's requests on to its pages.
    /// </summary>
    public class ClientWindowViewModel : NavigationWindowViewModelBase
    {
        private IVaultService VaultService { get; }
        private IAuthenticationService AuthenticationService { get; }
        private IAccountInfoService AccountInfoService { get; }

        public ClientWindowViewModel(INavigationService navigationService,
            IVaultService vaultService,
            IAuthenticationService authenticationService,
            IAccountInfoService accountInfoService,
            IAutoUpdateService autoUpdateService,
            ILoggerService loggerService) : base(navigationService)
        {
            VaultService = vaultService;
            AuthenticationService = authenticationService;
            AccountInfoService = accountInfoService;
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            VaultService.VaultLocked += VaultService_VaultLocked;
            AuthenticationService.SoftLoggedOut += AuthenticationService_SoftLoggedOut;

            if (AccountInfoService.IsSoftLogin() || !AccountInfoService.IsLoggedIn())
            {
                Navigate<SoftLoginViewModel>();
            }
            else if (VaultService.GetVaultStatus() == VaultStatus.Unlocked)
            {
                Navigate<HomePageViewModel>();
            }
            else
            {
                Navigate<UnlockVaultViewModel>();
            }
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            VaultService.VaultLocked -= VaultService_VaultLocked;
            AuthenticationService.SoftLoggedOut -= AuthenticationService_SoftLoggedOut;
        }

        public void ShowUpdateNotes()
        {
            MessengerInstance.Send(new ShowUpdateNotesFollowupMessage());
        }

        /// <summary>
        /// Selects the item in the list, which shows its detail page, then puts that page in edit
        /// mode.
        /// </summary>
        public void EditVaultItem(VaultItem item)
        {
            MessengerInstance.Send(new SelectVaultItemMessage(item));
            MessengerInstance.Send(new EditVaultItemDetailMessage(item));
        }

        public void CreateVaultItem(MenuItemType type)
        {
            MessengerInstance.Send(new AddNewVaultItemMessage(type));
        }

        public void SendFeedback()
        {
            MessengerInstance.Send(new ReportLogMessage());
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
            RunOnMainThread(() => Navigate<UnlockVaultViewModel>());
        }

        private void AuthenticationService_SoftLoggedOut(object sender, EventArgs e)
        {
            RunOnMainThread(() => Navigate<SoftLoginViewModel>());
        }
    }
}
