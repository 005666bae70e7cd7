using GalaSoft.MvvmLight.Views;

using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Interfaces;

using System;

namespace ObroRia.ViewModels.Shared
{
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
        }

        public void UpdateCreditCardDateFilledChange(CreditCardItem oldItem)
        {
        }

        /// <summary>
        /// This returns a new item and leaves oldItem unmodified.
        /// </summary>
        private VaultItem UpdateLoginDateFilled(LoginItem oldItem)
        {
            var oldMetadata = oldItem.LoginMetadata;
            // The previous DateUpdated becomes dateFilled, and DateUpdated is set to the current
            // UTC time, so the old update time is kept rather than lost.
            var newMetadata = new LoginItemMetadata(oldMetadata, dateFilled: oldMetadata.DateUpdated,
                dateUpdated: DateTime.UtcNow);

            // A fresh Guid fills the first argument on every call, while the vault and item
            // identifiers, key generator and content are passed through unchanged from oldItem.
            return new LoginItem(Guid.NewGuid().ToString(), oldItem.VaultUuid, oldItem.ItemUuid, oldItem.Uuid,
                oldItem.KeyGenerator, newMetadata, oldItem.LoginContent);
        }

        private VaultItem UpdateCreditCardDateFilled(CreditCardItem oldItem)
        {
            var oldMetadata = oldItem.CreditCardMetadata;
            // The same date shift applies here: the old DateUpdated moves into dateFilled, and
            // DateUpdated becomes the current UTC time.
            var newMetadata = new CreditCardMetadata(oldMetadata, dateFilled: oldMetadata.DateUpdated,
                dateUpdated: DateTime.UtcNow);

            return new CreditCardItem(Guid.NewGuid().ToString(), oldItem.VaultUuid, oldItem.ItemUuid, oldItem.Uuid,
                oldItem.KeyGenerator, newMetadata, oldItem.CreditCardContent);
        }
    }
}
