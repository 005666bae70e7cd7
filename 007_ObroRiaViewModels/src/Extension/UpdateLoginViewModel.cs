/*
 * Lets the user apply a newly captured login to one or more existing logins. Setting OldLoginItems
 * rebuilds DisplayItems with one entry per old item in the same order, decrypting each item to
 * show its notes, and a lone entry is preselected. UpdateCommand maps the selected display entries
 * back to old items by index. It merges the new login's metadata and decrypted content into each
 * of them and writes every result to the vault in place of the original.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.Command;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Extension
{
    public class UpdateLoginViewModel : ObroRiaViewModel
    {
        private LoginItem _newLoginItem;
        private List<LoginItem> _oldLoginItems;
        private ObservableCollection<DisplayUpdateLoginItem> _displayItems;
        private int _selectedCount;

        private RelayCommand _updateCommand;

        private IVaultService VaultService { get; set; }
        private IVaultItemService VaultItemService { get; set; }
        private IFaviconService FaviconService { get; set; }

        public LoginItem NewLoginItem
        {
            get => _newLoginItem;
            set
            {
                if (value == _newLoginItem) return;
                _newLoginItem = value;
                RaisePropertyChanged(nameof(NewLoginItem));
            }
        }

        /// <summary>
        /// The display list is rebuilt before any notification, so observers of OldLoginItems
        /// already see matching DisplayItems. IsSelectable is raised as well, because it depends on
        /// the item count.
        /// </summary>
        public List<LoginItem> OldLoginItems
        {
            get => _oldLoginItems;
            set
            {
                if (value == _oldLoginItems) return;
                _oldLoginItems = value;
                UpdateDisplayItems();
                RaisePropertyChanged(nameof(OldLoginItems));
                RaisePropertyChanged(() => IsSelectable);
            }
        }

        public ObservableCollection<DisplayUpdateLoginItem> DisplayItems
        {
            get => _displayItems;
            set
            {
                if (value == _displayItems) return;
                _displayItems = value;
                RaisePropertyChanged(nameof(DisplayItems));
            }
        }

        public int SelectedCount
        {
            get => _selectedCount;
            set
            {
                if (value != _selectedCount)
                {
                    _selectedCount = value;
                    RaisePropertyChanged(nameof(SelectedCount));
                    RaisePropertyChanged(() => IsItemSelected);
                }
            }
        }

        public bool IsItemSelected => SelectedCount > 0;

        /// <summary>
        /// Selection is offered only when there are two or more old items, which matches the
        /// automatic selection of a single item.
        /// </summary>
        public bool IsSelectable => OldLoginItems.Count > 1;

        public RelayCommand UpdateCommand => _updateCommand ?? (_updateCommand = new RelayCommand(UpdateLoginItem));

        public UpdateLoginViewModel(IVaultService vaultService, IVaultItemService vaultItemService, IFaviconService faviconService)
        {
            VaultService = vaultService;
            VaultItemService = vaultItemService;
            FaviconService = faviconService;
        }

        /// <summary>
        /// DisplayItems is replaced with a new collection rather than cleared, so the binding
        /// receives one property change for the whole list.
        /// </summary>
        private void UpdateDisplayItems()
        {
            DisplayItems = new ObservableCollection<DisplayUpdateLoginItem>();
            foreach (var loginItem in OldLoginItems)
            {
                var loginMetadata = loginItem.LoginMetadata;
                var decryptedLoginContent = VaultItemService.DecryptLoginItem(loginItem);
                // Notes stored in the metadata take precedence, and the decrypted content's notes
                // are shown only when the metadata notes are null or empty.
                var notes = !string.IsNullOrEmpty(loginMetadata.Notes) ? loginMetadata.Notes : decryptedLoginContent.Notes;
                var placeholderColorHex = FaviconService.GetPlaceholderColourHex(loginItem.KeyGenerator);
                var placeholderText = FaviconService.GetPlaceholderText(loginItem.Name);
                var faviconFilePath = FaviconService.GetFaviconFilePath(loginMetadata.Website);
                DisplayItems.Add(new DisplayUpdateLoginItem(loginItem.Name, loginMetadata.DateCreated, loginMetadata.Website, loginMetadata.Username, notes, placeholderColorHex, placeholderText, faviconFilePath));
            }
            // With exactly one old item, that entry is marked selected and SelectedCount is
            // incremented, so IsItemSelected turns true without any user input.
            if (DisplayItems.Count == 1)
            {
                DisplayItems[0].IsSelected = true;
                SelectedCount += 1;
            }
        }

        /// <summary>
        /// This relies on DisplayItems and OldLoginItems sharing index order. For example, with
        /// three items where only the second entry is selected, just OldLoginItems[1] is returned.
        /// </summary>
        private List<LoginItem> GetSelectedLoginItems()
        {
            var items = new List<LoginItem>();

            for (var i = 0; i < OldLoginItems.Count; i++)
            {
                if (DisplayItems[i].IsSelected)
                {
                    items.Add(OldLoginItems[i]);
                }
            }

            return items;
        }

        private void UpdateLoginItem()
        {
            var items = GetSelectedLoginItems();
            // The new login is decrypted once, outside the loop, and reused for every selected
            // item.
            var decryptedNew = VaultItemService.DecryptLoginItem(NewLoginItem);

            foreach (var loginItem in items)
            {
                var decryptedOld = VaultItemService.DecryptLoginItem(loginItem);
                var newMetadata = MergeMetadata(loginItem.LoginMetadata, NewLoginItem.LoginMetadata);
                // The old item's metadata notes are passed so that they take priority over the
                // content notes in the merge.
                var newContent = MergeContent(decryptedOld, decryptedNew, loginItem.LoginMetadata.Notes);
                var newItem = VaultItemService.UpdateVaultItemMetadataAndContent(loginItem, newMetadata, newContent);
                // The vault receives both the rebuilt item and the original item it replaces.
                VaultService.UpdateVaultItem(newItem, loginItem);
            }
        }

        private DecryptedLoginItemContent MergeContent(DecryptedLoginItemContent c1, DecryptedLoginItemContent c2, string metadataNotes = null)
        {
            // Notes follow a three-step priority: metadata notes first, then the new content's
            // notes, then the old content's notes. For example, metadataNotes "" with new notes
            // "x" gives "x". Password and OTP take the new value and fall back to the old one when
            // the new value is null or empty.
            var notes = !string.IsNullOrEmpty(metadataNotes) ? metadataNotes : !string.IsNullOrEmpty(c2.Notes) ? c2.Notes : c1.Notes;
            var otp = !string.IsNullOrEmpty(c2.OTP) ? c2.OTP : c1.OTP;
            var password = !string.IsNullOrEmpty(c2.Password) ? c2.Password : c1.Password;

            return new DecryptedLoginItemContent(c1, password, otp, notes);
        }

        /// <summary>
        /// Username comes from m2 when it is non-empty, otherwise null is passed. The four URL
        /// fields are taken from m2 only when m2 has a website; if it has none, null is passed for
        /// all four, so a login URL without a website is not copied.
        /// </summary>
        private LoginItemMetadata MergeMetadata(LoginItemMetadata m1, LoginItemMetadata m2)
        {
            string username = !string.IsNullOrEmpty(m2.Username) ? m2.Username : null;
            var website = !string.IsNullOrEmpty(m2.Website) ? m2.Website : null;
            var loginUrl = !string.IsNullOrEmpty(m2.Website) ? m2.LoginUrl : null;
            var faviconUrl = !string.IsNullOrEmpty(m2.Website) ? m2.FaviconUrl : null;
            var frameUrl = !string.IsNullOrEmpty(m2.Website) ? m2.FrameUrl : null;

            return new LoginItemMetadata(m1, website: website, loginUrl: loginUrl, faviconUrl: faviconUrl, frameUrl: frameUrl, username: username);
        }
    }
}
