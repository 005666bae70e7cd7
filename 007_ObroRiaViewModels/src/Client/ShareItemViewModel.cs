/*
 * Backs the dialog that shares a vault item as a secret message. The caller hands in the message
 * and the item through SetMessage and SetItem, which fill the display strings.
 * GenerateShareLinkAsync then sends the stored message to the API and exposes the resulting link,
 * a loading flag and any error. Loading subscribes to the vault's lock event and unloading removes
 * it, so a lock while the dialog is open sets ShouldClose for the view to react to. Use of the
 * share feature is reported to the tracking service on load and on each link request.
 */
using System;
using System.Threading.Tasks;

using ObroRia.Common;
using ObroRia.Models.Encryption;
using ObroRia.Models.Hivemind;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

using static ObroRia.ViewModels.Resources.Strings;

namespace ObroRia.ViewModels.Client
{
    public class ShareItemViewModel : ObroRiaViewModel
    {
        string _itemType;
        string _itemName;
        string _shareLink;
        bool _isLoading;
        string _errorMessage;
        bool _shouldClose;

        private IApiClientService ApiClientService { get; }
        private IVaultService VaultService { get; }
        private IHivemindService HivemindService { get; }

        public string ItemType
        {
            get { return _itemType; }

            private set
            {
                if (value != _itemType)
                {
                    _itemType = value;
                    RaisePropertyChanged();
                    // ItemNameWithType is computed from ItemType and ItemName, so each of these
                    // setters must announce it too, or the combined label goes stale.
                    RaisePropertyChanged(() => ItemNameWithType);
                }
            }
        }

        public string ItemName
        {
            get { return _itemName; }

            private set
            {
                if (value != _itemName)
                {
                    _itemName = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => ItemNameWithType);
                }
            }
        }

        /// <summary>
        /// Joins the two with a space. For example, the name "Bank" with a login type gives "Bank"
        /// followed by the LoginLower string. An empty name leaves a leading space.
        /// </summary>
        public string ItemNameWithType => $"{ItemName} {ItemType}";

        public string ShareLink
        {
            get { return _shareLink; }

            private set
            {
                if (value != _shareLink)
                {
                    _shareLink = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }

            private set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        public string ErrorMessage
        {
            get { return _errorMessage; }

            private set
            {
                if (value != _errorMessage)
                {
                    _errorMessage = value;
                    RaisePropertyChanged();
                    // HasError is derived from ErrorMessage, so it is notified alongside it.
                    RaisePropertyChanged(() => HasError);
                }
            }
        }

        public bool ShouldClose
        {
            get { return _shouldClose; }

            private set
            {
                if (value != _shouldClose)
                {
                    _shouldClose = value;
                    RaisePropertyChanged();
                }
            }
        }

        public ShareItemViewModel(
            IApiClientService apiClientService,
            IVaultService vaultService,
            IHivemindService hivemindService)
        {
            ApiClientService = apiClientService;
            VaultService = vaultService;
            HivemindService = hivemindService;
        }

        private SecretMessage? Message { get; set; }
        private VaultItem VaultItem { get; set; }

        /// <summary>
        /// Anything that is not a SecretMessage, including null, is ignored, and the previously
        /// stored message is kept.
        /// </summary>
        public void SetMessage(object message)
        {
            if (message is SecretMessage secretMessage)
            {
                Message = secretMessage;
            }
        }

        public void SetItem(object item)
        {
            // The matched type picks the lowercase label. An unrecognised type or null clears
            // VaultItem and uses the generic label; ItemName then keeps its previous value,
            // because the name is only copied when an item was matched.
            switch (item)
            {
                case LoginItem loginItem:
                    VaultItem = loginItem;
                    ItemType = LoginLower;
                    break;
                case CreditCardItem creditCardItem:
                    VaultItem = creditCardItem;
                    ItemType = CreditCardLower;
                    break;
                case NoteItem noteItem:
                    VaultItem = noteItem;
                    ItemType = NoteLower;
                    break;
                default:
                    VaultItem = null;
                    ItemType = ItemLower;
                    break;
            }

            if (VaultItem != null)
            {
                ItemName = VaultItem.Name;
            }
        }

        public async Task<bool> GenerateShareLinkAsync()
        {
            // Tracked before any check, so a request that fails for a missing message still counts
            // as a use.
            HivemindService.TrackFeatureUsedAsync(HivemindFeature.ItemShareGenerateLink, ClientType.App);

            if (!Message.HasValue)
            {
                ErrorMessage = Resources.ErrorStrings.Generic;
                return false;
            }

            // The finally block clears IsLoading on success, on a failed result and if the API
            // call throws.
            try
            {
                IsLoading = true;

                Result<string> result = await ApiClientService.ShareSecretMessageAsync(Message.Value);

                if (!result.IsSuccess)
                {
                    ErrorMessage = Resources.ErrorStrings.Generic;
                    return false;
                }

                ShareLink = result.Value;

                return true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            // Must be undone in ExecuteUnloadCommand. Otherwise the service keeps a reference to
            // this view model, and a later lock would still set ShouldClose.
            VaultService.VaultLocked += VaultService_VaultLocked;

            Task.Run(async () => await HivemindService.TrackFeatureUsedAsync(HivemindFeature.ItemShareClick, ClientType.App));
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            VaultService.VaultLocked -= VaultService_VaultLocked;
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
            // The change is routed through RunOnMainThread because the thread that raises the lock
            // event is not fixed here, and ShouldClose drives the view.
            RunOnMainThread(() => ShouldClose = true);
        }
    }
}
