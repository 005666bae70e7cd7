/*
 * Adds deletion and an upgrade link to the base view model for a partially shown vault item.
 * Deletion is requested through a messenger message whose callback deletes the item through the
 * vault service and clears the displayed fields only when the deletion succeeds.
 * GetUpgradeLinkAsync returns the link from the API client, or null after showing a connection
 * error banner.
 */
using GalaSoft.MvvmLight.Command;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Resources;
using ObroRia.Common;

namespace ObroRia.ViewModels.Client.VaultItemDetail
{
    public class PartialItemDetailViewModel : PartialItemDetailViewModelBase
    {
        #region Properties
        private IVaultService VaultService { get; }

        private IApiClientService ApiService { get; }
        #endregion

        #region Commands
        private RelayCommand _deleteCommand;

        /// <summary>
        /// Created lazily on first access and then reused.
        /// </summary>
        public RelayCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new RelayCommand(ExecuteDeleteCommand));
        #endregion

        #region Constructor
        public PartialItemDetailViewModel(INavigationService navigationService,
                                          IFaviconService faviconService,
                                          IVaultService vaultService,
                                          IApiClientService apiService) : base(navigationService, faviconService)
        {
            VaultService = vaultService;
            ApiService = apiService;
        }
        #endregion

        #region Methods
        #region Commands Methods
        private void ExecuteDeleteCommand()
        {
            // Nothing happens when no item is shown.
            if (Item == null)
            {
                return;
            }

            // The deletion is not done here but handed over in the message as a callback; whoever
            // handles the message decides whether to run it. Item, name and icon are cleared only
            // when the vault service reports success.
            MessengerInstance.Send(new PermanentDeleteMessage(Item, () =>
            {
                if (VaultService.DeleteVaultItem(Item).IsSuccess)
                {
                    Item = null;
                    Name = "";
                    FaviconPlaceholderText = "";
                    FaviconFilePath = null;
                }
            }));
        }
        #endregion

        public async Task<string> GetUpgradeLinkAsync()
        {
            // On failure the user sees the generic connection error and the caller receives null,
            // so callers must check for null before using the link.
            var result = await ApiService.GetUpgradeLinkAsync();

            if (result.IsSuccess)
            {
                return result.Value;
            }

            MessengerInstance.Send(new ShowErrorBannerMessage(ErrorStrings.GenericConnection));
            return null;
        }
        #endregion
    }
}
