/*
 * Turns a vault item into bindable login fields for a detail page. The base calls the
 * SetPropertiesFromVaultItem override whenever VaultItem changes. That override reads the website
 * and username from metadata and derives favicon data from them, then decrypts the item to get the
 * OTP value, notes and password length. It finishes by choosing a password strength.
 * LaunchAndFillCommand sends a fill message for the current item, and GetPassword reads the
 * password through the vault item service on demand.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
namespace ObroRia.ViewModels.Extension.VaultItemDetail
{
    public class LoginItemDetailViewModel : VaultItemDetailViewModelBase
    {
        IFaviconService FaviconService { get; set; }
        IPasswordService PasswordService { get; set; }
        IOTPService OTPService { get; }
        /// <summary>
        /// Reads back null when the current item is not a login; assigning goes through the
        /// VaultItem setter and so refills every field.
        /// </summary>
        public LoginItem LoginItem { get => VaultItem as LoginItem; set => VaultItem = value; }
        #region Metadata Bindable Properties
        private bool _hasFavicon;
        /// <summary>
        /// Set from the favicon service for the website, separately from FaviconFilePath.
        /// </summary>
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
        private string _website;
        public string Website
        {
            get => _website;
            set
            {
                if (value != _website)
                {
                    _website = value;
                    RaisePropertyChanged(nameof(Website));
                    RaisePropertyChanged(() => IsWebsiteAvailable);
                }
            }
        }
        public bool IsWebsiteAvailable => !string.IsNullOrEmpty(Website);
        private string _username;
        public string Username
        {
            get => _username;
            set
            {
                if (value != _username)
                {
                    _username = value;
                    RaisePropertyChanged(nameof(Username));
                    RaisePropertyChanged(() => IsUsernameAvailable);
                }
            }
        }
        public bool IsUsernameAvailable => !string.IsNullOrEmpty(Username);
        #endregion
        #region Content Bindable Properties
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
        /// <summary>
        /// Either the strength stored in metadata or one computed from the decrypted password, or 0
        /// when decryption returned nothing.
        /// </summary>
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
        /// <summary>
        /// Holds the decrypted OTP value that OTPService.GenerateOTP takes as input; OTPCurrentCode
        /// holds the generated code.
        /// </summary>
        private string _otp;
        public string OTP
        {
            get => _otp;
            set
            {
                if (value != _otp)
                {
                    _otp = value;
                    RaisePropertyChanged(nameof(OTP));
                    RaisePropertyChanged(() => IsOTPAvailable);
                }
            }
        }
        public bool IsOTPAvailable => !string.IsNullOrEmpty(OTP);
        private double _otpRemainingTime;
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
                if(value != _otpCurrentCode)
                {
                    _otpCurrentCode = value;
                    RaisePropertyChanged(nameof(OTPCurrentCode));
                }
            }
        }
        #endregion
        #region Commands
        private RelayCommand _launchAndFillCommand;
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public RelayCommand LaunchAndFillCommand => _launchAndFillCommand ?? (_launchAndFillCommand = new RelayCommand(LaunchAndFill));
        #endregion
        public LoginItemDetailViewModel(INavigationService navigationService, IVaultService vaultService, IVaultItemService vaultItemService, IFaviconService faviconService, IPasswordService passwordService, IOTPService otpService) : base(navigationService, vaultService, vaultItemService)
        {
            FaviconService = faviconService;
            PasswordService = passwordService;
            OTPService = otpService;
        }
        /// <summary>
        /// Regenerates OTPCurrentCode from the current OTP value, so OTP must be assigned first;
        /// callers can call it again to refresh the code.
        /// </summary>
        public void UpdateCurrentOTPCOde()
        {
            OTPCurrentCode = OTPService.GenerateOTP(OTP);
        }
        protected override void SetPropertiesFromVaultItem(Models.VaultItems.VaultItem item)
        {
            base.SetPropertiesFromVaultItem(item);
            // Name and Notes are already set by the base; for any other item type the login fields
            // keep their previous values.
            if (!(item is LoginItem loginItem)) return; //set general info
            Website = loginItem.LoginMetadata.Website;
            Username = loginItem.LoginMetadata.Username;
            // Website is assigned first because the favicon flag and path are both looked up from
            // it.
            HasFavicon = FaviconService.HasFaviconForUrl(Website);
            FaviconFilePath = FaviconService.GetFaviconFilePath(Website);
            // The colour is derived from the item's KeyGenerator, while the placeholder text comes
            // from the metadata name.
            FaviconPlaceholderColour = FaviconService.GetPlaceholderColourHex(item.KeyGenerator);
            FaviconPlaceholderText = FaviconService.GetPlaceholderText(loginItem.LoginMetadata.Name);
            var decrypted = VaultItemService.DecryptLoginItem(loginItem);
            OTP = decrypted?.OTP;
            // Runs after OTP is assigned, so the code it shows belongs to this item.
            UpdateCurrentOTPCOde();
            // Decrypted notes take priority; when they are empty, the metadata notes set by the
            // base call are kept.
            Notes = string.IsNullOrEmpty(decrypted?.Notes) ? loginItem.LoginMetadata.Notes : decrypted.Notes;
            //for Content properties
            var passwordLength = decrypted?.Password.Length??0; //dictates the placeholder length
            // Takes as many leading ciphertext characters as the password has, so a 10-character
            // password gives a 10-character placeholder; with no login content the placeholder is
            // empty.
            PasswordPlaceholder = loginItem.LoginContent?.EncryptedContent.Ciphertext.Substring(0, passwordLength)??"";
            // A stored strength of 0 is treated as not yet computed, and the strength is then
            // worked out from the decrypted password.
            if (decrypted == null) PasswordStrength = 0;
            else if (loginItem.LoginMetadata.PasswordStrength == 0) PasswordStrength = PasswordService.GetPasswordStrengthString(decrypted.Password);
            else PasswordStrength = loginItem.LoginMetadata.PasswordStrength;
        }
        /// <summary>
        /// The true flag asks the receiver to fill the item as well as open it; subclasses may
        /// override this.
        /// </summary>
        protected virtual void LaunchAndFill() //sends open url message with intent to fill
        {
            MessengerInstance.Send(new FillVaultItemMessage(LoginItem, true));
        }
        /// <summary>Gets the current viewmodels loginitem password as a disposablestring.</summary>
        public DisposableString GetPassword()
        {
            // Falls back to an empty DisposableString, so callers never receive null.
            return VaultItemService.GetPasswordFromLoginItem(LoginItem) ?? new DisposableString();
        }
        public void UpdateDateFilled() //updates the date filled change for the login metadata
        {
            // Requires VaultItem to be a LoginItem; the cast throws for any other item type.
            UpdateLoginItemDateFilledChange((LoginItem)VaultItem);
        }
    }
}
