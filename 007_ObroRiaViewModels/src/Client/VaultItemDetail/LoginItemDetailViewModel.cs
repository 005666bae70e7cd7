/*
 * Backs the detail view of a login vault item: it copies a stored login's metadata and decrypted
 * content into bindable properties, keeps derived flags such as availability and autofill in step
 * with them, and turns the edited values back into a new encrypted login item.
 * SetPropertiesFromVaultItem loads an item, and ClearFields and AddNewVaultItem reset the view for
 * a new one. SaveVaultItem merges the new password, OTP secret and notes with any content that
 * still decrypts, and CreateVaultItem encrypts that content and builds the metadata from the
 * current property values. Name-based suggestions come from the favicon service and can be copied
 * into the form.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using Newtonsoft.Json;
using ObroRia.Common;
using ObroRia.Common.Extensions;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Extensions;
using ObroRia.ViewModels.Messages;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace ObroRia.ViewModels.Client.VaultItemDetail
{
    /// <summary>
    /// Detail view model for login items; the base class holds the shared VaultItem, Name, Notes,
    /// EditMode and unsaved-change tracking that these properties rely on.
    /// </summary>
    public class LoginItemDetailViewModel : VaultItemDetailViewModelBase
    {
        #region Properties
        private IFaviconService FaviconService { get; }
        private IPasswordService PasswordService { get; }
        private IOTPService OTPService { get; }
        private IHostResolverService HostResolverService { get; }

        /// <summary>
        /// Typed view of the base VaultItem; the getter returns null when the current item is not a
        /// login item.
        /// </summary>
        public LoginItem LoginItem
        {
            get => VaultItem as LoginItem;
            set
            {
                VaultItem = value;
            }
        }

        private string _website;
        /// <summary>
        /// Setting a different value also refreshes the two flags derived from the website, and
        /// marks the item as changed only while editing.
        /// </summary>
        public string Website
        {
            get => _website;
            set
            {
                if (value != _website)
                {
                    _website = value;
                    RaisePropertyChanged(nameof(Website));
                    RaisePropertyChanged(nameof(AutofillEnabled));
                    RaisePropertyChanged(() => IsWebsiteAvailable);
                    if (EditMode)
                    {
                        HasUnsavedChanges = true;
                    }
                }
            }
        }

        public bool IsWebsiteAvailable => !string.IsNullOrEmpty(Website);

        /// <summary>
        /// Autofill is offered only outside edit mode, when either the visible website or the
        /// stored login URL is a valid URL. EditMode changes are re-announced through the
        /// PropertyChanged handler because this value depends on them.
        /// </summary>
        public bool AutofillEnabled => EditMode ? false : HostResolverService.IsValidUrl(Website) || HostResolverService.IsValidUrl(LoginItem?.LoginMetadata?.LoginUrl);

        private string _login;
        /// <summary>
        /// Changes mark the item as unsaved only in edit mode, so loading an item while viewing
        /// does not flag it.
        /// </summary>
        public string Login
        {
            get => _login;
            set
            {
                if (value != _login)
                {
                    _login = value;
                    RaisePropertyChanged(nameof(Login));
                    RaisePropertyChanged(() => IsLoginAvailable);
                    if (EditMode)
                    {
                        HasUnsavedChanges = true;
                    }
                }
            }
        }

        public bool IsLoginAvailable => !string.IsNullOrEmpty(Login);

        private string _passwordPlaceholder;
        public string PasswordPlaceholder
        {
            get => _passwordPlaceholder;
            set
            {
                if (value != _passwordPlaceholder)
                {
                    _passwordPlaceholder = value;
                    RaisePropertyChanged(nameof(PasswordPlaceholder));
                    RaisePropertyChanged(() => IsPasswordAvailable);
                }
            }
        }

        public bool IsPasswordAvailable => !string.IsNullOrEmpty(PasswordPlaceholder);

        private string _otp;
        /// <summary>
        /// Holds the OTP secret. An empty or null value also clears the displayed code, so a stale
        /// code is not shown after the secret is removed.
        /// </summary>
        public string OTP
        {
            get => _otp;
            set
            {
                if (value != _otp)
                {
                    _otp = value;

                    if (string.IsNullOrEmpty(value))
                    {
                        OTPCurrentCode = null;
                    }
                    RaisePropertyChanged(nameof(OTP));
                    RaisePropertyChanged(() => IsOTPAvailable);
                    if (EditMode)
                    {
                        HasUnsavedChanges = true;
                    }
                }
            }
        }

        private string _otpSecretInput;
        /// <summary>
        /// Raw secret typed by the user; both derived flags below are re-announced because they are
        /// computed from this text.
        /// </summary>
        public string OTPSecretInput
        {
            get => _otpSecretInput;
            set
            {
                if (value != _otpSecretInput)
                {
                    _otpSecretInput = value;
                    RaisePropertyChanged(nameof(OTPSecretInput));
                    RaisePropertyChanged(() => IsOTPSecretAvailable);
                    RaisePropertyChanged(() => IsOTPSecretInputValid);
                    if (EditMode)
                    {
                        HasUnsavedChanges = true;
                    }
                }
            }
        }

        public bool IsOTPAvailable => !string.IsNullOrEmpty(OTP);
        /// <summary>
        /// Spaces are ignored, so input made only of spaces counts as no secret at all.
        /// </summary>
        public bool IsOTPSecretAvailable => !string.IsNullOrEmpty(_otpSecretInput) && !string.IsNullOrEmpty(_otpSecretInput.Replace(" ", ""));
        /// <summary>
        /// Input is treated as valid only if the OTP service can generate a non-empty code from it
        /// with spaces removed; for example "ABCD EFGH" is tried as "ABCDEFGH".
        /// </summary>
        public bool IsOTPSecretInputValid => IsOTPSecretAvailable && !string.IsNullOrEmpty(OTPService.GenerateOTP(_otpSecretInput.Replace(" ", "")));

        private double _otpRemainingTime;
        /// <summary>
        /// Remaining lifetime of the current code; this class only stores and announces it and
        /// never sets it.
        /// </summary>
        public double OTPRemainingTime
        {
            get => _otpRemainingTime;
            set
            {
                if (value != _otpRemainingTime)
                {
                    _otpRemainingTime = value;
                    RaisePropertyChanged(nameof(OTPRemainingTime));
                }
            }
        }

        private string _otpCurrentCode;
        public string OTPCurrentCode
        {
            get => _otpCurrentCode;
            set
            {
                if (value != _otpCurrentCode)
                {
                    _otpCurrentCode = value;
                    RaisePropertyChanged(nameof(OTPCurrentCode));
                }
            }
        }

        private bool _hasFavicon;
        public bool HasFavicon
        {
            get => _hasFavicon;
            set
            {
                if (value != _hasFavicon)
                {
                    _hasFavicon = value;
                    RaisePropertyChanged(nameof(HasFavicon));
                }
            }
        }

        private string _faviconFilePath;
        public string FaviconFilePath
        {
            get => _faviconFilePath;
            set
            {
                if (value != _faviconFilePath)
                {
                    _faviconFilePath = value;
                    RaisePropertyChanged(nameof(FaviconFilePath));
                }
            }
        }

        private string _faviconPlaceholderColour;
        public string FaviconPlaceholderColour
        {
            get => _faviconPlaceholderColour;
            set
            {
                if (value != _faviconPlaceholderColour)
                {
                    _faviconPlaceholderColour = value;
                    RaisePropertyChanged(nameof(FaviconPlaceholderColour));
                }
            }
        }

        private string _faviconPlaceholderText;
        public string FaviconPlaceholderText
        {
            get => _faviconPlaceholderText;
            set
            {
                if (value != _faviconPlaceholderText)
                {
                    _faviconPlaceholderText = value;
                    RaisePropertyChanged(nameof(FaviconPlaceholderText));
                }
            }
        }

        private bool _autofillPage;
        public bool AutofillPage
        {
            get => _autofillPage;
            set
            {
                if (value != _autofillPage)
                {
                    _autofillPage = value;
                    RaisePropertyChanged(nameof(AutofillPage));
                }
            }
        }

        private bool _autofillAllPages;
        public bool AutofillAllPages
        {
            get => _autofillAllPages;
            set
            {
                if (value != _autofillAllPages)
                {
                    _autofillAllPages = value;
                    RaisePropertyChanged(nameof(AutofillAllPages));
                }
            }
        }

        private bool _requireMasterPassword;
        public bool RequireMasterPassword
        {
            get => _requireMasterPassword;
            set
            {
                if (value != _requireMasterPassword)
                {
                    _requireMasterPassword = value;
                    RaisePropertyChanged(nameof(RequireMasterPassword));
                }
            }
        }

        private int _passwordStrength;
        public int PasswordStrength
        {
            get => _passwordStrength;
            set
            {
                if (value != _passwordStrength)
                {
                    _passwordStrength = value;
                    RaisePropertyChanged(nameof(PasswordStrength));
                }
            }
        }

        protected int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value != _selectedIndex)
                {
                    _selectedIndex = value;
                    RaisePropertyChanged(nameof(SelectedIndex));
                }
            }
        }

        /// <summary>
        /// Suggestion rows built by SetItemSuggestions; each row carries display data only and no
        /// vault item.
        /// </summary>
        private ObservableCollection<DisplayDataItem<DisplayLoginSuggestion, VaultItem>> _itemSuggestions;
        public ObservableCollection<DisplayDataItem<DisplayLoginSuggestion, VaultItem>> ItemSuggestions
        {
            get => _itemSuggestions;
            set
            {
                if (value != _itemSuggestions)
                {
                    _itemSuggestions = value;
                    RaisePropertyChanged(nameof(ItemSuggestions));
                }
            }
        }

        /// <summary>
        /// Raised after PopulateSelectedSuggestion has copied a suggestion into the form.
        /// </summary>
        public event EventHandler SuggestionPopulated;
        #endregion

        #region Commands
        private RelayCommand _fillVaultItemCommand;

        /// <summary>
        /// Created lazily on first access and then reused.
        /// </summary>
        public RelayCommand FillVaultItemCommand => _fillVaultItemCommand ?? (_fillVaultItemCommand = new RelayCommand(ExecuteFillVaultItemCommand));
        #endregion

        #region Constructor
        public LoginItemDetailViewModel(INavigationService navigationService,
                                        IVaultService vaultService,
                                        IVaultItemService vaultItemService,
                                        IAuthenticationService authenticationService,
                                        IPasswordService passwordService,
                                        IOTPService otpService,
                                        IFaviconService faviconService,
                                        IHostResolverService hostResolverService,
                                        IApiClientService apiClientService) : base(navigationService,
                                                                                          vaultService,
                                                                                          vaultItemService,
                                                                                          authenticationService,
                                                                                          apiClientService)
        {
            FaviconService = faviconService;
            PasswordService = passwordService;
            OTPService = otpService;
            HostResolverService = hostResolverService;
            // Sets the item type and an empty suggestion list. A SelectedIndex of -1 means no
            // suggestion is selected.
            ItemType = VaultItemType.LoginItem.Value;
            ItemSuggestions = new ObservableCollection<DisplayDataItem<DisplayLoginSuggestion, VaultItem>>();
            SelectedIndex = -1;
            // Subscribes to the view model's own notifications so that AutofillEnabled can follow
            // EditMode, which the base class owns.
            PropertyChanged += LoginItemDetailViewModel_PropertyChanged;
        }

        private void LoginItemDetailViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only EditMode changes matter here, because AutofillEnabled returns false while
            // editing.
            if (e.PropertyName.Equals(nameof(EditMode)))
            {
                RaisePropertyChanged(() => AutofillEnabled);
            }
        }
        #endregion

        #region Methods
        #region Command methods
        private void ExecuteFillVaultItemCommand()
        {
            // Asks, through the messenger, for the current item to be filled; this class does
            // nothing else for the request.
            MessengerInstance.Send(new FillVaultItemMessage(VaultItem, true));
        }
        #endregion

        public DisposableString GetLoginItemPassword()
        {
            // Falls back to an empty DisposableString, so callers never receive null even when no
            // password can be read.
            return VaultItemService.GetPasswordFromLoginItem(LoginItem) ?? new DisposableString();
        }

        public void UpdatePasswordStrength(DisposableString password)
        {
            // Strength comes from the password service and is published through PasswordStrength.
            PasswordStrength = PasswordService.GetPasswordStrength(password);
        }

        public void UpdateCurrentOTPCOde()
        {
            // Regenerates the code from the stored OTP secret; the result replaces OTPCurrentCode.
            OTPCurrentCode = OTPService.GenerateOTP(OTP);
        }

        protected override void SetPropertiesFromVaultItem(VaultItem vaultItem)
        {
            base.SetPropertiesFromVaultItem(vaultItem);

            // Non-login items keep only the values the base class set.
            if (!(vaultItem is LoginItem loginItem))
            {
                return;
            }

            // Resetting OTP first runs its setter, which clears OTPCurrentCode, so no code from a
            // previously shown item remains while this one loads.
            OTP = null;

            Website = loginItem.LoginMetadata.Website;
            Login = loginItem.LoginMetadata.Username;
            AutofillAllPages = loginItem.LoginMetadata.AutofillAllPages;
            AutofillPage = loginItem.LoginMetadata.AutofillPage;
            RequireMasterPassword = loginItem.LoginMetadata.RequireMasterPassword;

            // Plain fields come from the unencrypted metadata; the OTP secret, notes and password
            // need decryption, which may yield null.
            DecryptedLoginItemContent decryptedLoginItemContent = VaultItemService.DecryptLoginItem(loginItem);
            OTP = decryptedLoginItemContent?.OTP;
            UpdateCurrentOTPCOde();
            // Decrypted notes win; the metadata notes are used only when decryption gave no notes
            // or empty notes.
            Notes = string.IsNullOrEmpty(decryptedLoginItemContent?.Notes) ? loginItem.LoginMetadata.Notes : decryptedLoginItemContent.Notes;

            // When decryption failed the length is 0, which leaves the placeholder empty and
            // IsPasswordAvailable false.
            int passwordLength = decryptedLoginItemContent?.Password?.Length ?? 0;

            // The placeholder has the same length as the real password but is cut from the
            // ciphertext, so the view can show a masked string of the right size without the plain
            // password. For a 12-character password it is the first 12 ciphertext characters; with
            // no content it is "".
            PasswordPlaceholder = loginItem.LoginContent?.EncryptedContent.Ciphertext.Substring(0, passwordLength) ?? "";

            // Strength is 0 when the content cannot be decrypted. A stored strength of 0 is
            // treated as not stored, so it is computed from the decrypted password; any other
            // stored value is used as is.
            if (decryptedLoginItemContent == null)
            {
                PasswordStrength = 0;
            }
            else if (loginItem.LoginMetadata.PasswordStrength == 0)
            {
                PasswordStrength = PasswordService.GetPasswordStrengthString(decryptedLoginItemContent.Password);
            }
            else
            {
                PasswordStrength = loginItem.LoginMetadata.PasswordStrength;
            }

            SetFavicon(loginItem);
        }

        /// <summary>
        /// Defaults for an empty form: both autofill options are on, the master password is not
        /// required, and the strength starts at 1.
        /// </summary>
        protected override void ClearFields()
        {
            base.ClearFields();
            Website = "";
            Login = "";
            PasswordPlaceholder = "";
            HasFavicon = false;
            FaviconFilePath = null;
            FaviconPlaceholderColour = null;
            FaviconPlaceholderText = "";
            AutofillPage = true;
            AutofillAllPages = true;
            RequireMasterPassword = false;
            PasswordStrength = 1;
            OTP = "";
            Notes = "";
        }

        protected override void HandleEditVaultItemMessage(EditVaultItemDetailMessage m)
        {
            // Only login items are taken. The item is assigned before EditCommand runs so that
            // editing starts with this item loaded.
            if (m.Item is LoginItem)
            {
                VaultItem = m.Item;
                EditCommand.Execute(null);
            }
        }

        public void UpdateDateFilled()
        {
            // Requires the current item to be a login item; any other type makes the cast throw.
            UpdateLoginItemDateFilledChange((LoginItem)VaultItem);
        }

        public override void AddNewVaultItem()
        {
            // After the base setup, this shows the new-login icon on a white placeholder and
            // resets the strength to 0.
            base.AddNewVaultItem();
            FaviconFilePath = "Assets/Images/NewLogin.png";
            FaviconPlaceholderColour = "white";
            PasswordStrength = 0;
        }

        private void SetFavicon(LoginItem loginItem)
        {
            // The icon and its fallback colour and text come from the website, the item's key
            // generator and its name.
            HasFavicon = FaviconService.HasFaviconForUrl(loginItem.LoginMetadata.Website);
            FaviconFilePath = FaviconService.GetFaviconFilePath(loginItem.LoginMetadata.Website);
            FaviconPlaceholderColour = FaviconService.GetPlaceholderColourHex(loginItem.KeyGenerator);
            FaviconPlaceholderText = FaviconService.GetPlaceholderText(loginItem.LoginMetadata.Name);
        }

        protected override VaultItem CreateVaultItem(string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DecryptedVaultItemContent decryptedContent, VaultItemMetadata oldMetadata = null)
        {
            // Returns null for content that is not login content, and also when encryption does
            // not yield login content.
            if (!(decryptedContent is DecryptedLoginItemContent))
            {
                return null;
            }

            LoginItemContent loginItemContent = VaultItemService.EncryptContent(decryptedContent, keyGenerator) as LoginItemContent;

            if (loginItemContent == null)
            {
                return null;
            }

            LoginItemMetadata loginItemMetadata;
            // When the old metadata is login metadata it is passed in, so fields these arguments
            // do not cover can carry over. Every listed field is taken from the current property
            // values and not from the decrypted content.
            if (oldMetadata is LoginItemMetadata oldLoginMetadata)
            {
                loginItemMetadata = new LoginItemMetadata(old: oldLoginMetadata,
                                                          website: Website,
                                                          username: Login,
                                                          autofillAllPages: AutofillAllPages,
                                                          autofillPage: AutofillPage,
                                                          requireMasterPassword: RequireMasterPassword,
                                                          passwordStrength: PasswordStrength,
                                                          name: Name,
                                                          dateFilled: oldMetadata.DateFilled);
            }
            else
            {
                // Builds fresh metadata when there is no old login metadata; the fill date is
                // still copied from old metadata of any other type when it exists.
                loginItemMetadata = new LoginItemMetadata(website: Website,
                                                          username: Login,
                                                          autofillAllPages: AutofillAllPages,
                                                          autofillPage: AutofillPage,
                                                          requireMasterPassword: RequireMasterPassword,
                                                          passwordStrength: PasswordStrength,
                                                          name: Name,
                                                          dateFilled: oldMetadata?.DateFilled);
            }

            LoginItem loginItem = new LoginItem(uuid,
                                                vaultUuid,
                                                itemUuid,
                                                previousUuid,
                                                keyGenerator,
                                                loginItemMetadata,
                                                loginItemContent);

            return loginItem;
        }

        /// <summary>
        /// If the current item still decrypts, the new password, OTP secret and notes are combined
        /// with its old content; otherwise content is built from these three values alone.
        /// </summary>
        public void SaveVaultItem(string password, string otp, string notes)
        {
            DecryptedLoginItemContent content;

            if (HasOldContent(LoginItem, out DecryptedLoginItemContent oldContent))
            {
                content = new DecryptedLoginItemContent(oldContent, password, otp, notes);
            }
            else
            {
                content = new DecryptedLoginItemContent(password, otp, notes);
            }

            SaveVaultItem(content);
        }

        /// <summary>
        /// Returns false, with content null, when there is no item or it cannot be decrypted.
        /// </summary>
        private bool HasOldContent(LoginItem item, out DecryptedLoginItemContent content)
        {
            content = null;

            if (item == null)
            {
                return false;
            }

            content = VaultItemService.DecryptLoginItem(item);

            return content != null;
        }

        /// <summary>
        /// Returns false without touching the list when there is no name. Otherwise the list is
        /// rebuilt from favicon matches for the lowercased name, and the result tells whether any
        /// match was found.
        /// </summary>
        public bool SetItemSuggestions()
        {
            if (Name == null)
            {
                return false;
            }

            ItemSuggestions.Clear();

            foreach ((string name, string website, string faviconPath) in FaviconService.GetMatchingItems(Name.ToLower()))
            {
                ItemSuggestions?.Add(new DisplayDataItem<DisplayLoginSuggestion, VaultItem>(new DisplayLoginSuggestion(name, website, faviconPath), null));
            }

            return ItemSuggestions.Count > 0;
        }

        /// <summary>
        /// The index must be a valid position in ItemSuggestions. The suggestion's name, Detail and
        /// icon path become the item's name, website and icon, and the event is raised after all
        /// three are set.
        /// </summary>
        public void PopulateSelectedSuggestion(int i)
        {
            var suggestion = ItemSuggestions[i].DisplayItem;

            Name = suggestion.Name;
            Website = suggestion.Detail;
            FaviconFilePath = suggestion.FaviconFilePath;

            SuggestionPopulated?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
