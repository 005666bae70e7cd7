/*
 * Records that a login or credit card item has just been filled. Each public method builds a
 * replacement item from the old one, keeping its vault, item and key-generator data and its
 * content but giving its metadata fresh fill and update times. It then passes the new and old
 * items to the vault service's update call with true.
 */
using GalaSoft.MvvmLight.Views;

using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Interfaces;

using System;

namespace ObroRia.ViewModels.Shared
{
    /// <summary>
    /// Derived view models supply both services through the constructor. Only VaultService is used
    /// here.
    /// </summary>
    public abstract class VaultItemViewModelBase : NavigationViewModel
    {
        protected IVaultService VaultService { get; }
        protected IVaultItemService VaultItemService { get; }

        protected VaultItemViewModelBase(INavigationService navigationService, IVaultService vaultService, IVaultItemService vaultItemService) : base(navigationService)
        {
            VaultService = vaultService;
            VaultItemService = vaultItemService;
        }

        public void UpdateLoginItemDateFilledChange(LoginItem oldItem)
        {
            VaultService.UpdateVaultItem(UpdateLoginDateFilled(oldItem), oldItem, true);
        }

        public void UpdateCreditCardDateFilledChange(CreditCardItem oldItem)
        {
            VaultService.UpdateVaultItem(UpdateCreditCardDateFilled(oldItem), oldItem, true);
        }

        private VaultItem UpdateLoginDateFilled(LoginItem oldItem)
        {
            var oldMetadata = oldItem.LoginMetadata;
            // Both dateFilled and DateUpdated become the current UTC time, so the fill is synced.
            var newMetadata = new LoginItemMetadata(oldMetadata, dateFilled: DateTime.UtcNow,
                dateUpdated: DateTime.UtcNow);

            // The replacement's first argument is a newly generated GUID string, while VaultUuid,
            // ItemUuid and Uuid are copied unchanged.
            return new LoginItem(Guid.NewGuid().ToString(), oldItem.VaultUuid, oldItem.ItemUuid, oldItem.Uuid,
                oldItem.KeyGenerator, newMetadata, oldItem.LoginContent);
        }

        private VaultItem UpdateCreditCardDateFilled(CreditCardItem oldItem)
        {
            var oldMetadata = oldItem.CreditCardMetadata;
            // The same dates apply here: dateFilled and DateUpdated become the current UTC time.
            var newMetadata = new CreditCardMetadata(oldMetadata, dateFilled: DateTime.UtcNow,
                dateUpdated: DateTime.UtcNow);

            return new CreditCardItem(Guid.NewGuid().ToString(), oldItem.VaultUuid, oldItem.ItemUuid, oldItem.Uuid,
                oldItem.KeyGenerator, newMetadata, oldItem.CreditCardContent);
        }
    }
}
