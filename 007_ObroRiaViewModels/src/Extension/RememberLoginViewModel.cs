/*
 * Holds a login captured by the extension so the user can confirm or rename it before it is saved.
 * Setting LoginItem fills the name and favicon display properties from the item's metadata through
 * the favicon service, and each of those setters raises its own change notification.
 * RememberCommand then builds the stored item from the possibly edited Name and hands it to the
 * vault service for insertion.
 */
using GalaSoft.MvvmLight.Command;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Extension
{
    public class RememberLoginViewModel : ObroRiaViewModel
    {
        private LoginItem _loginItem;
        private string _name;
        private bool _hasFavicon;
        private string _faviconFilePath;
        private string _faviconPlaceholderColour;
        private string _faviconPlaceholderText;

        private RelayCommand _neverRememberCommand;
        private RelayCommand _rememberCommand;

        private IVaultService VaultService { get; set; }
        private IVaultItemService VaultItemService { get; set; }
        private IFaviconService FaviconService { get; }

        /// <summary>
        /// Assigning a new item notifies for LoginItem first, then overwrites Name and the four
        /// favicon properties from it. The value must be non-null, because its metadata is read
        /// right after it is stored.
        /// </summary>
        public LoginItem LoginItem
        {
            get => _loginItem;
            set
            {
                if (value == _loginItem) return;
                _loginItem = value;
                RaisePropertyChanged(nameof(LoginItem));

                // This replaces any name the user typed for a previous item, so the editable Name
                // always starts from the new item's stored name.
                Name = _loginItem.LoginMetadata.Name;
                HasFavicon = FaviconService.HasFaviconForUrl(_loginItem.LoginMetadata.Website);
                FaviconFilePath = FaviconService.GetFaviconFilePath(_loginItem.LoginMetadata.Website);
                // The placeholder colour is derived from the item's key generator, while the
                // placeholder text comes from its name.
                FaviconPlaceholderColour = FaviconService.GetPlaceholderColourHex(_loginItem.KeyGenerator);
                FaviconPlaceholderText = FaviconService.GetPlaceholderText(_loginItem.LoginMetadata.Name);
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name) return;
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public bool HasFavicon
        {
            get => _hasFavicon;
            set
            {
                if (value == _hasFavicon) return;
                _hasFavicon = value;
                RaisePropertyChanged(nameof(HasFavicon));
            }
        }

        public string FaviconFilePath
        {
            get => _faviconFilePath;
            set
            {
                if (value == _faviconFilePath) return;
                _faviconFilePath = value;
                RaisePropertyChanged(nameof(FaviconFilePath));
            }
        }

        public string FaviconPlaceholderColour
        {
            get => _faviconPlaceholderColour;
            set
            {
                if (value == _faviconPlaceholderColour) return;
                _faviconPlaceholderColour = value;
                RaisePropertyChanged(nameof(FaviconPlaceholderColour));
            }
        }

        public string FaviconPlaceholderText
        {
            get => _faviconPlaceholderText;
            set
            {
                if (value == _faviconPlaceholderText) return;
                _faviconPlaceholderText = value;
                RaisePropertyChanged(nameof(FaviconPlaceholderText));
            }
        }

        public RelayCommand NeverRememberCommand => _neverRememberCommand ?? (_neverRememberCommand = new RelayCommand(() =>
        {
        }));

        /// <summary>
        /// The command is created on first read and cached in the field, so bindings keep getting
        /// the same instance.
        /// </summary>
        public RelayCommand RememberCommand => _rememberCommand ?? (_rememberCommand = new RelayCommand(() =>
        {
            RememberLoginItem();
        }));

        public RememberLoginViewModel(IVaultService vaultService,
            IVaultItemService vaultItemService,
            IFaviconService faviconService)
        {
            VaultService = vaultService;
            VaultItemService = vaultItemService;
            FaviconService = faviconService;
        }

        /// <summary>
        /// Saves the current LoginItem, putting the user-edited Name in place of the item's
        /// metadata name when the two differ.
        /// </summary>
        private void RememberLoginItem()
        {
            var loginItem = LoginItem;

            // When the name is unchanged, the original item is inserted as it is. Otherwise a copy
            // is made that replaces only the metadata and carries over every identifier, the key
            // generator and the login content.
            if (Name != loginItem.Metadata.Name)
            {
                var newMetadata = new LoginItemMetadata(loginItem.LoginMetadata, name: Name);
                loginItem = new LoginItem(loginItem.Uuid, loginItem.VaultUuid, loginItem.ItemUuid, loginItem.PreviousUuid, loginItem.KeyGenerator, newMetadata, loginItem.LoginContent);
            }
            VaultService.InsertVaultItem(loginItem);
        }
    }
}
