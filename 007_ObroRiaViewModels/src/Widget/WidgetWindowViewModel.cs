/*
 * Top-level widget view model that routes queries and vault locks to pages. SetQueryCommand goes
 * to the unlock page when the vault is locked and to the main page otherwise, passing the query
 * either way. The VaultLocked handler is attached on load and removed on unload, so lock events
 * only move the widget while it is loaded.
 */
using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Widget
{
    public class WidgetWindowViewModel : NavigationViewModel
    {
        private RelayCommand<VaultItemQuery> _setQueryCommand;

        private IVaultService VaultService { get; }

        public RelayCommand<VaultItemQuery> SetQueryCommand =>
            _setQueryCommand ??
            (_setQueryCommand = new RelayCommand<VaultItemQuery>(ExecuteSetQueryCommand));

        public WidgetWindowViewModel(INavigationService navigationService, IVaultService vaultService) : base(
            navigationService)
        {
            VaultService = vaultService;
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            // Attached after the base load; the matching removal in unload keeps the handler from
            // stacking up across repeated loads.
            VaultService.VaultLocked += VaultServiceOnVaultLocked;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            VaultService.VaultLocked -= VaultServiceOnVaultLocked;
        }

        private void VaultServiceOnVaultLocked(object sender, EventArgs eventArgs)
        {
            // Navigation is wrapped in RunOnMainThread; no parameter is passed, so the unlock page
            // keeps a null query and later opens the main page with none.
            RunOnMainThread(() => Navigate<UnlockVaultViewModel>());    
        }
        
        private void ExecuteSetQueryCommand(VaultItemQuery query)
        {
            if (VaultService.GetVaultStatus() == VaultStatus.Locked)
            {
                // The unlock page keeps this query and forwards it to the main page after
                // unlocking.
                Navigate<UnlockVaultViewModel>(query);
                return;
            }
            Navigate<MainPageViewModel>(query);
        }      
    }
}
