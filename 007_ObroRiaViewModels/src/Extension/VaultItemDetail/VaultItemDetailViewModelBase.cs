/*
 * Shared base for vault item detail pages. Navigation passes in a VaultItem. The setter then
 * stores it, raises its notification and calls the virtual SetPropertiesFromVaultItem, which fills
 * Name and Notes. Subclasses override that method, call the base first and then add their own
 * fields. Back and edit commands are created lazily and act on the current item.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;
using ObroRia.ViewModels.Messages;
namespace ObroRia.ViewModels.Extension.VaultItemDetail
{
    public abstract class VaultItemDetailViewModelBase : VaultItemViewModelBase
    {
        #region VaultItem Property
        protected VaultItemDetailViewModelBase(INavigationService navigationService, IVaultService vaultService, IVaultItemService vaultItemService) : base(navigationService, vaultService, vaultItemService)
        {
        }
        private VaultItem _vaultItem;
        public VaultItem VaultItem
        {
            get => _vaultItem;
            set
            {
                // An equal assignment is skipped, so the same item is not decrypted and copied
                // into the fields again.
                if (value != VaultItem)
                {
                    _vaultItem = value;
                    RaisePropertyChanged(nameof(VaultItem));
                    // Runs after the change notification, so bindings to VaultItem update before
                    // the derived fields are filled.
                    SetPropertiesFromVaultItem(value);
                }
            }
        }
        #endregion
        #region General Properties
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (value != _name)
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }
        private string _notes;
        public string Notes
        {
            get => _notes;
            set
            {
                if (value != _notes)
                {
                    _notes = value;
                    RaisePropertyChanged(nameof(Notes));
                    RaisePropertyChanged(() => IsNotesAvailable);
                }
            }
        }
        public bool IsNotesAvailable => !string.IsNullOrEmpty(Notes);
        #endregion
        #region Commands
        private RelayCommand _goBackCommand;
        public RelayCommand GoBackCommand => _goBackCommand ?? (_goBackCommand = new RelayCommand(NavigateBack));
        private RelayCommand _editCommand;
        /// <summary>
        /// Sends the item current when the command runs, not the one present when the command was
        /// created.
        /// </summary>
        public RelayCommand EditCommand => _editCommand ?? (_editCommand = new RelayCommand(() => MessengerInstance.Send(new EditVaultItemMessage(VaultItem))));
        #endregion
        protected override void OnNavigatedTo(object param)
        {
            base.OnNavigatedTo(param);
            // Parameters that are not a VaultItem leave the current item unchanged.
            if (param is VaultItem vaultItem) VaultItem = vaultItem;
        }
        /// <summary>
        /// Overrides call this first, so their own handling of notes can replace the metadata notes
        /// set here.
        /// </summary>
        protected virtual void SetPropertiesFromVaultItem(VaultItem item)
        {
            Name = item.Name;
            Notes = item.Metadata.Notes;
        }
    }
}
