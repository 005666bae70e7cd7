using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// The client's main page after unlock: it passes the chosen menu filter to the item list,
    /// locks the vault on request and tells the page when the trial has ended.
    /// </summary>
    public class HomePageViewModel : NavigationViewModel
    {
        private RelayCommand<MenuItem> _setVaultItemFilterCommand;
        private RelayCommand<object> _lockVaultCommand;

        private IVaultService VaultService { get; }
        private IAccountInfoService AccountInfoService { get; }

        /// <summary>
        /// Raised on load, and when the trial ends while shown, until the page reports the modal
        /// as shown.
        /// </summary>
        public event EventHandler TrialEnded;

        public RelayCommand<MenuItem> SetVaultItemFilterCommand =>
            _setVaultItemFilterCommand ?? (_setVaultItemFilterCommand = new RelayCommand<MenuItem>(SetVaultItemFilter));

        public RelayCommand<object> LockVaultCommand =>
            _lockVaultCommand ?? (_lockVaultCommand = new RelayCommand<object>(_ => VaultService.LockVault()));

        public HomePageViewModel(INavigationService navigationService, IVaultService vaultService, IAccountInfoService accountInfoService)
            : base(navigationService)
        {
            VaultService = vaultService;
            AccountInfoService = accountInfoService;
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            AccountInfoService.IsTrialChanged += AccountInfoService_IsTrialChanged;
            CheckTrialEnded();
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            AccountInfoService.IsTrialChanged -= AccountInfoService_IsTrialChanged;
        }

        public void TrialEndedModalShown()
        {
            AccountInfoService.ShowTrialEnded = false;
        }

        private void AccountInfoService_IsTrialChanged(object sender, EventArgs e)
        {
            RunOnMainThread(CheckTrialEnded);
        }

        private void CheckTrialEnded()
        {
            if (AccountInfoService.ShowTrialEnded)
            {
                TrialEnded?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The menu entries that filter the list: the item types and the trash; any other entry
        /// shows all items.
        /// </summary>
        private void SetVaultItemFilter(MenuItem menuItem)
        {
            switch (menuItem?.Type)
            {
                case MenuItemType.Logins:
                    MessengerInstance.Send(new SetVaultItemFilterMessage(VaultItemType.LoginItem, false));
                    break;
                case MenuItemType.SecureNotes:
                    MessengerInstance.Send(new SetVaultItemFilterMessage(VaultItemType.NoteItem, false));
                    break;
                case MenuItemType.CreditCards:
                    MessengerInstance.Send(new SetVaultItemFilterMessage(VaultItemType.CreditCardItem, false));
                    break;
                case MenuItemType.Trash:
                    MessengerInstance.Send(new SetVaultItemFilterMessage(null, true));
                    break;
                default:
                    MessengerInstance.Send(new SetVaultItemFilterMessage());
                    break;
            }
        }
    }
}
