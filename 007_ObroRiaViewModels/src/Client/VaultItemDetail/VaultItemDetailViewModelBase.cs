/*
 * Shared base for the detail view of a single vault item. It holds the common fields (name, notes,
 * trash flag, dates, type) and the view/edit state. Assigning VaultItem runs UpdateVaultItem,
 * which leaves edit mode and then either copies the item's values into the fields or clears them.
 * Subclasses extend that copying and clearing and build the concrete item in CreateVaultItem.
 * Saving writes a new record into the first vault and announces it with SelectVaultItemMessage.
 * Trash, restore and delete hand the item to the vault service, and logout or a vault lock wipes
 * the displayed data.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using System;
using System.Linq;
using System.Linq.Expressions;
using ObroRia.Common.Extensions;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Encryption;
using ObroRia.Models.VaultItems;
using ObroRia.Services;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client.VaultItemDetail
{
    public abstract class VaultItemDetailViewModelBase : VaultItemViewModelBase
    {
        /// <summary>
        /// Notes limit in characters, compared with NoteEditCount; the warning text appears once
        /// WARNING_THRESHOLD or fewer characters remain.
        /// </summary>
        public static readonly int MAX_NOTE_LENGTH = 5000;
        public static readonly int WARNING_THRESHOLD = 100;
        private VaultItem _vaultItem;
        private string _itemType;
        private string _name;
        private bool _trashed;
        private string _notes;
        private int _noteEditCount;
        private DateTime? _lastModified;
        private DateTime? _createdAt;
        private bool _editMode;
        private string _validationSummary;
        private bool _hasUnsavedChanges;
        private RelayCommand _editCommand;
        private RelayCommand _cancelEditCommand;
        private RelayCommand _trashCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _restoreCommand;
        private RelayCommand _goBackCommand;

        protected IAuthenticationService AuthenticationService { get; }
        protected IApiClientService ApiClientService { get; }
        public VaultItem VaultItem
        {
            get => _vaultItem;
            set
            {
                // Assigning a different item reloads all fields through UpdateVaultItem, which
                // also leaves edit mode.
                if (value == _vaultItem)
                    return;
                _vaultItem = value;
                UpdateVaultItem(value);
                RaisePropertyChanged();
            }
        }

        public string ItemType
        {
            get => _itemType;
            set
            {
                if (value == _itemType)
                    return;
                _itemType = value;
                RaisePropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;
                _name = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsFormSubmittable);
                // Only edits made in edit mode count as unsaved; UpdateVaultItem turns edit mode
                // off before copying values in, so loading an item does not mark it dirty.
                if (EditMode)
                    HasUnsavedChanges = true;
            }
        }

        public bool Trashed
        {
            get => _trashed;
            set
            {
                if (value == _trashed)
                    return;
                _trashed = value;
                RaisePropertyChanged();
            }
        }

        public string Notes
        {
            get => _notes;
            set
            {
                if (value == _notes)
                    return;
                // Changing the notes text does not itself mark unsaved changes; the NoteEditCount
                // setter does that.
                _notes = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsNotesAvailable);
            }
        }

        public int NoteEditCount
        {
            get => _noteEditCount;
            set
            {
                if (value == _noteEditCount)
                    return;
                _noteEditCount = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsFormSubmittable);
                RaisePropertyChanged(() => CharacterLimitCopy);
                RaisePropertyChanged(() => ShowCharacterLimitCopy);
                RaisePropertyChanged(() => CharacterLimitCopyColor);
                if (EditMode)
                    HasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// All four must hold: a named item in edit mode with a change and a count of 5000 can be
        /// submitted, but a count of 5001 cannot.
        /// </summary>
        public bool IsFormSubmittable =>
            EditMode && HasUnsavedChanges && NoteEditCount <= MAX_NOTE_LENGTH && !string.IsNullOrEmpty(Name);

        public string CharacterLimitCopy
        {
            get
            {
                // Traced with the limit of 5000: a count of 4800 leaves 200 and gives no text;
                // 4950 gives the approaching-limit text with 50; 5000 gives the limit-reached
                // text; 5010 gives the over-limit text with 10.
                int numberOfCharactersRemaining = MAX_NOTE_LENGTH - NoteEditCount;
                if (numberOfCharactersRemaining > WARNING_THRESHOLD)
                    return string.Empty;
                if (numberOfCharactersRemaining > 0)
                    return string.Format(Strings.ApproachingLimitXRemaining, numberOfCharactersRemaining);
                if (numberOfCharactersRemaining == 0)
                    return Strings.CharacterLimitReached;
                return string.Format(Strings.LimitReachedXOver, numberOfCharactersRemaining * -1);
            }
        }

        public bool ShowCharacterLimitCopy => EditMode && !string.IsNullOrEmpty(CharacterLimitCopy);

        public string CharacterLimitCopyColor
        {
            get
            {
                int numberOfCharactersRemaining = MAX_NOTE_LENGTH - NoteEditCount;
                // The first color covers the warning band of 1 to 100 remaining, and every other
                // case gets the second; above 100 remaining the color goes unseen because
                // ShowCharacterLimitCopy is false.
                if ((numberOfCharactersRemaining > 0) && (numberOfCharactersRemaining <= WARNING_THRESHOLD))
                    return "#ed7923";
                return "#fe3824";
            }
        }

        public bool IsNotesAvailable => !string.IsNullOrEmpty(Notes);

        public DateTime? LastModified
        {
            // An unset date reads as the current local time rather than null, while the setter
            // still compares against the stored value; CreatedAt behaves the same way.
            get => _lastModified ?? DateTime.Now;
            set
            {
                if (value == _lastModified)
                    return;
                _lastModified = value;
                RaisePropertyChanged();
            }
        }

        public DateTime? CreatedAt
        {
            get => _createdAt ?? DateTime.Now;
            set
            {
                if (value == _createdAt)
                    return;
                _createdAt = value;
                RaisePropertyChanged();
            }
        }

        public bool EditMode
        {
            get => _editMode;
            set
            {
                if (value == _editMode)
                    return;
                _editMode = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsNotesAvailable);
                RaisePropertyChanged(() => IsFormSubmittable);
                RaisePropertyChanged(() => ShowCharacterLimitCopy);
                // Entering or leaving edit mode always starts with no unsaved changes, so only an
                // edit made after the switch counts.
                HasUnsavedChanges = false;
            }
        }

        public string ValidationSummary
        {
            get => _validationSummary;
            set
            {
                if (value == _validationSummary)
                    return;
                _validationSummary = value;
                RaisePropertyChanged();
            }
        }

        public bool HasUnsavedChanges
        {
            get => _hasUnsavedChanges;
            set
            {
                if (value == _hasUnsavedChanges)
                    return;
                _hasUnsavedChanges = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsFormSubmittable);
            }
        }

        public RelayCommand EditCommand => _editCommand ?? (_editCommand = new RelayCommand(() => { EditMode = true; },
                   () => !EditMode, false));

        public RelayCommand CancelEditCommand => _cancelEditCommand
                                                 ?? (_cancelEditCommand =
                                                     new RelayCommand(ExecuteCancelEditCommand, false));

        public RelayCommand TrashCommand =>
            _trashCommand ?? (_trashCommand = new RelayCommand(ExecuteTrashCommand, false));

        public RelayCommand DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new RelayCommand(ExecuteDeleteCommand, false));

        public RelayCommand RestoreCommand =>
            _restoreCommand ?? (_restoreCommand = new RelayCommand(ExecuteRestoreCommand, false));

        public RelayCommand GoBackCommand =>
            _goBackCommand ?? (_goBackCommand = new RelayCommand(NavigateBack, false));

        protected VaultItemDetailViewModelBase(INavigationService navigationService, IVaultService vaultService,
                                               IVaultItemService vaultItemService,
                                               IAuthenticationService authenticationService,
                                               IApiClientService apiClientService)

            : base(navigationService, vaultService, vaultItemService)
        {
            AuthenticationService = authenticationService;
            ApiClientService = apiClientService;
            // Registered in the constructor, unlike the event handlers that the load and unload
            // commands attach and detach.
            MessengerInstance.Register<EditVaultItemDetailMessage>(this, HandleEditVaultItemMessage);
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            // All three events wipe the displayed item; the unload command detaches the same
            // handlers.
            VaultService.VaultLocked += VaultService_VaultLocked;
            AuthenticationService.LoggedOut += AuthenticationService_LoggedOut;
            AuthenticationService.SoftLoggedOut += AuthenticationService_SoftLoggedOut;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();
            VaultService.VaultLocked -= VaultService_VaultLocked;
            AuthenticationService.LoggedOut -= AuthenticationService_LoggedOut;
            AuthenticationService.SoftLoggedOut -= AuthenticationService_SoftLoggedOut;
        }
        
        protected void SaveVaultItem(DecryptedVaultItemContent decryptedContent)
        {
            Result<System.Collections.Generic.List<Vault>> vaultsResult = VaultService.GetVaults();
            // Saving needs at least one vault; a failed lookup or an empty list stops here with a
            // message.
            if (!vaultsResult.IsSuccess || vaultsResult.Value.Count < 1)
            {
                ValidationSummary = "Vault not found";
                return;
            }

            // Items are always saved into the first vault returned.
            Models.Vault vault = vaultsResult.Value.First();
            VaultItem vaultItem;
            Result result = null;

            // An empty name is replaced before the item is built; in edit mode this also marks
            // unsaved changes.
            if (string.IsNullOrEmpty(Name))
                Name = "New Item";

            // Every save gets a fresh record uuid, for new and existing items alike.
            string vaultItemUuid = Guid.NewGuid().ToString();

            //New vault item
            if (VaultItem == null)
            {
                // A new item gets its own fresh item uuid and key generator, and no previous uuid.
                vaultItem = CreateVaultItem(vaultItemUuid, vault.Uuid, System.Guid.NewGuid().ToString(),
                                            null, System.Guid.NewGuid().ToString(), decryptedContent);
                if (vaultItem != null)
                    result = VaultService.InsertVaultItem(vaultItem);
            }
            //Existing one
            else
            {
                var oldVaultItem = VaultItem;
                // An edit keeps the item uuid, key generator and metadata and passes the old
                // record's uuid as the previous one, so the save produces a new record linked to
                // the one it replaces.
                vaultItem = CreateVaultItem(vaultItemUuid, vault.Uuid, oldVaultItem.ItemUuid, oldVaultItem.Uuid,
                                            oldVaultItem.KeyGenerator, decryptedContent, oldVaultItem.Metadata);
                if (vaultItem != null)
                    result = VaultService.UpdateVaultItem(vaultItem, oldVaultItem);
            }

            // A null result means CreateVaultItem returned null, and then the message shows no
            // error detail.
            if (result == null || !result.IsSuccess)
            {
                ValidationSummary = $"Error saving vault item: {result?.Error}";
                return;
            }

            // On success the new item is announced and edit mode ends, which resets the unsaved
            // flag.
            Messenger.Default.Send(new SelectVaultItemMessage(vaultItem));
            EditMode = false;
        }

        /// <summary>
        /// Subclasses build the concrete item from these identifiers and the decrypted content;
        /// returning null aborts the save with an error message.
        /// </summary>
        protected abstract VaultItem CreateVaultItem(string uuid, string vaultUuid, string itemUuid, string previousUuid,
                                                     string keyGenerator, DecryptedVaultItemContent decryptedContent,
                                                     VaultItemMetadata oldMetadata = null);

        /// <summary>
        /// Drops the current item so the fields are cleared, then enters edit mode for a blank
        /// form.
        /// </summary>
        public virtual void AddNewVaultItem()
        {
            VaultItem = null;
            EditCommand.Execute(null);
        }

        protected virtual void ClearFields()
        {
            Name = null;
            Notes = "";
            Trashed = false;
        }

        protected void WipeData()
        {
            VaultItem = null;
            // Called explicitly because the VaultItem setter returns early when the value is
            // already null; this clears the fields either way.
            UpdateVaultItem(null);
        }

        protected virtual void SetPropertiesFromVaultItem(VaultItem vaultItem)
        {
            // Requires Metadata to be present; both dates are converted to local time for display.
            Name = vaultItem.Name;
            Notes = vaultItem.Metadata.Notes;
            Trashed = vaultItem.Metadata.IsTrashed;
            CreatedAt = vaultItem.Metadata.DateCreated.ToLocalTime();
            LastModified = vaultItem.Metadata.DateUpdated.ToLocalTime();
            ItemType = vaultItem.Metadata.Type.Value;
        }

        public virtual void ShowVaultItem(VaultItem item)
        {
            if (item != null)
            {
                // Compares by Uuid, so selecting the item already shown, even as a different
                // object, keeps the current edit state.
                if (item.Uuid != VaultItem?.Uuid)
                    VaultItem = item;
            }
        }

        private void ExecuteCancelEditCommand()
        {
            // Reapplying the current item discards the edits and leaves edit mode; for an unsaved
            // new item VaultItem is null, so the fields are cleared and the message carries null.
            UpdateVaultItem(VaultItem);
            Messenger.Default.Send(new SelectVaultItemMessage(VaultItem));
        }

        private void ExecuteTrashCommand()
        {
            if (VaultItem == null)
                return;
            // The display is cleared before the service call, which uses the saved reference;
            // restore follows the same order.
            var oldItem = VaultItem;
            VaultItem = null;
            VaultService.TrashVaultItem(oldItem);
        }

        private void ExecuteDeleteCommand()
        {
            if (VaultItem == null)
                return;
            // Deleting waits for a confirmation from whoever handles the message. The callback
            // acts on the item that was shown when the delete was requested.
            var itemToDelete = VaultItem;
            MessengerInstance.Send(new PermanentDeleteMessage(itemToDelete, () =>
            {
                // If the delete fails, the item stays on screen.
                if (VaultService.DeleteVaultItem(itemToDelete).IsSuccess)
                    VaultItem = null;
            }));
        }

        private void ExecuteRestoreCommand()
        {
            if (VaultItem == null)
                return;
            var oldItem = VaultItem;
            VaultItem = null;
            VaultService.RestoreVaultItem(oldItem);
        }

        private void AuthenticationService_LoggedOut(object sender, EventArgs e)
        {
            // RunOnMainThread makes the wipe and its change notifications happen on the main
            // thread, whichever thread raised the event.
            RunOnMainThread(WipeData);
        }

        private void AuthenticationService_SoftLoggedOut(object sender, EventArgs e)
        {
            RunOnMainThread(WipeData);
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
            RunOnMainThread(WipeData);
        }

        private void UpdateVaultItem(VaultItem item)
        {
            // Edit mode is turned off first so the field assignments that follow do not set
            // HasUnsavedChanges.
            EditMode = false;

            if (item == null)
            {
                ClearFields();
                return;
            }
            SetPropertiesFromVaultItem(item);
        }

        protected abstract void HandleEditVaultItemMessage(EditVaultItemDetailMessage m);
        /// <summary>
        /// Returns null when no item is shown or the service reports failure, so callers get either
        /// the shareable value or null.
        /// </summary>
        public object CreateShareableItem()
        {
            if (VaultItem == null)
                return null;
            var result = VaultItemService.CreateShareableVaultItem(VaultItem);
            if (!result.IsSuccess)
            {
                return null;
            }
            return result.Value;
        }
    }
}
