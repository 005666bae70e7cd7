/*
 * Password generator view model that regenerates a password through IPasswordService whenever an
 * option changes, and lowers the digit, capital and symbol counts when their sum exceeds Length.
 * The constructor copies the saved settings into backing fields, and OnNavigatedTo produces the
 * first password and uses its parameter to decide whether the use-password action is shown.
 * UsePasswordCommand encrypts the password into a new login item in the first vault, then sends a
 * copy of the password in a FillPasswordMessage. GetPasswordGeneratorSettings and
 * SavePasswordGeneratorSettings read and write the options through
 * IPasswordService.UserConfiguration.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common.Extensions;
using ObroRia.Models.Passwords;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.Common;

namespace ObroRia.ViewModels.Shared
{
    public class PasswordGeneratorViewModel : NavigationViewModel
    {
        private IPasswordService PasswordService { get; }
        private IVaultService VaultService { get; }
        private IHostResolverService HostResolverService { get; }
        private IVaultItemService VaultItemService { get; }

        private bool _isCharacterPassword;
        private int _length;
        private int _digits;
        private int _capitals;
        private int _symbols;
        private int _words;
        private string _separator;

        /// <summary>
        /// Password and PasswordStrength are derived from this result, so both change whenever it
        /// is replaced.
        /// </summary>
        private GeneratedPassword _generatedPassword;
        private bool _showUsePassword;

        private ObservableCollection<PasswordSeparator> _separators;

        public bool IsCharacterPassword
        {
            get { return _isCharacterPassword; }
            set
            {
                // The password is regenerated before this property is announced, so the Password
                // and PasswordStrength notifications fire first.
                if (value != _isCharacterPassword)
                {
                    _isCharacterPassword = value;
                    GeneratePasswordCommand.Execute(null);
                    RaisePropertyChanged();
                }
            }
        }

        public int Length
        {
            get { return _length; }
            set
            {
                if (value != _length)
                {
                    _length = value;
                    // The loop decrements the largest count, and ties go to Digits, then Capitals,
                    // then Symbols. For example, with Length set to 8 and counts 4, 3, 3 (sum 10),
                    // Digits drops to 3 and then to 2, leaving 2, 3, 3.
                    while (Length < Digits + Capitals + Symbols)
                    {
                        if (Digits > 0 && Digits >= Capitals && Digits >= Symbols)
                        {
                            _digits--;
                        }
                        else if (Capitals > 0 && Capitals >= Symbols)
                        {
                            _capitals--;
                        }
                        else
                        {
                            _symbols--;
                        }
                    }
                    GeneratePasswordCommand.Execute(null);
                    RaisePropertyChanged();
                    // The loop changes the backing fields without going through their setters, so
                    // all three counts are announced here.
                    RaisePropertyChanged(() => Digits);
                    RaisePropertyChanged(() => Capitals);
                    RaisePropertyChanged(() => Symbols);
                }
            }
        }

        public int Digits
        {
            get { return _digits; }
            set
            {
                if (value != _digits)
                {
                    _digits = value;
                    // Only Capitals and Symbols are lowered, and the loop stops once both are
                    // zero. For example, with Length 10, Capitals 3 and Symbols 2, setting Digits
                    // to 7 gives a sum of 12. Capitals drops to 2 and then to 1, leaving 7, 1, 2.
                    while (Length < Digits + Capitals + Symbols && Capitals + Symbols > 0)
                    {
                        if (Capitals > 0 && Capitals >= Symbols)
                        {
                            _capitals--;
                        }
                        else
                        {
                            _symbols--;
                        }
                    }
                    GeneratePasswordCommand.Execute(null);
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => Capitals);
                    RaisePropertyChanged(() => Symbols);
                }
            }
        }

        public int Capitals
        {
            get { return _capitals; }
            set
            {
                if (value != _capitals)
                {
                    _capitals = value;
                    // The value just set is kept, and Digits and Symbols absorb the excess, with
                    // Digits preferred on ties.
                    while (Length < Digits + Capitals + Symbols && Digits + Symbols > 0)
                    {
                        if (Digits > 0 && Digits >= Symbols)
                        {
                            _digits--;
                        }
                        else
                        {
                            _symbols--;
                        }
                    }
                    GeneratePasswordCommand.Execute(null);
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => Digits);
                    RaisePropertyChanged(() => Symbols);
                }
            }
        }

        public int Symbols
        {
            get { return _symbols; }
            set
            {
                if (value != _symbols)
                {
                    _symbols = value;
                    // The value just set is kept, and Digits and Capitals absorb the excess, with
                    // Digits preferred on ties.
                    while (Length < Digits + Capitals + Symbols && Digits + Capitals > 0)
                    {
                        if (Digits > 0 && Digits >= Capitals)
                        {
                            _digits--;
                        }
                        else
                        {
                            _capitals--;
                        }
                    }
                    GeneratePasswordCommand.Execute(null);
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => Digits);
                    RaisePropertyChanged(() => Capitals);
                }
            }
        }

        public int Words
        {
            get { return _words; }
            set
            {
                if (value != _words)
                {
                    _words = value;
                    // Word count and separator are not clamped; they only trigger regeneration.
                    GeneratePasswordCommand.Execute(null);
                    RaisePropertyChanged();
                }
            }
        }

        public string Separator
        {
            get { return _separator; }
            set
            {
                if (value != _separator)
                {
                    _separator = value;
                    GeneratePasswordCommand.Execute(null);
                    RaisePropertyChanged();
                }
            }
        }

        public GeneratedPassword GeneratedPassword
        {
            get { return _generatedPassword; }
            // There is no equality check, and only the derived Password and PasswordStrength are
            // announced, not this property itself.
            private set
            {
                _generatedPassword = value;
                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => PasswordStrength);
            }
        }

        public string Password
        {
            // Before the first generation this yields an empty string, and PasswordStrength yields
            // 0.
            get { return GeneratedPassword?.Password ?? ""; }
        }

        public int PasswordStrength
        {
            get { return GeneratedPassword?.Strength ?? 0; }
        }

        public bool ShowUsePassword
        {
            get { return _showUsePassword; }
            set
            {
                if (value != _showUsePassword)
                {
                    _showUsePassword = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set by OnNavigatedTo and used as the new login item's URL and as the source of its
        /// title.
        /// </summary>
        private string PageUrl { get; set; }

        public ObservableCollection<PasswordSeparator> Separators
        {
            get { return _separators; }
            set
            {
                if (value != _separators)
                {
                    _separators = value;
                    RaisePropertyChanged();
                }
            }
        }

        private RelayCommand _generatePasswordCommand;
        public RelayCommand GeneratePasswordCommand
        {
            get { return _generatePasswordCommand ?? (_generatePasswordCommand = new RelayCommand(ExecuteGeneratePasswordCommand)); }
        }

        private RelayCommand _goBackCommand;
        public RelayCommand GoBackCommand
        {
            get { return _goBackCommand ?? (_goBackCommand = new RelayCommand(ExecuteGoBackCommand)); }
        }

        private RelayCommand _usePasswordCommand;
        public RelayCommand UsePasswordCommand
        {
            get { return _usePasswordCommand ?? (_usePasswordCommand = new RelayCommand(ExecuteUsePasswordCommand)); }
        }

        /// <summary>
        /// The characters are copied into a DisposableString, and only the temporary char array is
        /// cleared afterwards. The Password string itself stays in GeneratedPassword.
        /// </summary>
        public DisposableString GetDisposablePassword()
        {
            DisposableString dispostablePassword = new DisposableString(Password.Length);
            char[] passwordArray = Password.ToCharArray();

            dispostablePassword.CopyFromArray(passwordArray);
            Array.Clear(passwordArray, 0, passwordArray.Length);

            return dispostablePassword;
        }

        public void SavePasswordGeneratorSettings()
        {
            // All seven options are stored together, whichever mode is active.
            PasswordService.UserConfiguration = new PasswordGeneratorSettings(IsCharacterPassword, Length, Digits,
                Capitals, Symbols, Words, Separator);
        }

        private void ExecuteUsePasswordCommand()
        {
            // The login is saved before the message is sent. If CreateNewLogin returns early, the
            // message is still sent.
            CreateNewLogin(Password);
            var disposePassword = GetDisposablePassword();
            MessengerInstance.Send(new FillPasswordMessage(disposePassword));
        }

        private void CreateNewLogin(string password)
        {
            // The same key id is passed to EncryptContent and to the LoginItem, tying the
            // encrypted content to the item.
            string createdVaultItemKeyId = Guid.NewGuid().ToString();
            // Only the password is filled in; the other two content values are empty strings.
            DecryptedLoginItemContent itemContent = new DecryptedLoginItemContent(password, String.Empty, String.Empty);
            LoginItemContent encryptedLoginContent = VaultItemService.EncryptContent(itemContent, createdVaultItemKeyId) as LoginItemContent;
            // The as cast yields null when encryption returns something other than a
            // LoginItemContent, and then nothing is stored.
            if (encryptedLoginContent == null)
            {
                return;
            }

            var vaults = VaultService.GetVaults();
            // Storing requires a successful vault lookup with at least one vault, and the item
            // always goes into the first vault returned.
            if (!vaults.IsSuccess || vaults.Value.Count == 0)
                return;

            string vaultUuid = vaults.Value.First().Uuid;

            // The item title is the top-level host of PageUrl with Capitalize applied.
            string title = HostResolverService.GetTopLevelHost(PageUrl).Capitalize();
            var metadata = new LoginItemMetadata(PageUrl, null, null, null, false, 
                false, false, null, PasswordStrength, title);
            // Each item gets two fresh GUIDs besides the key id, and dateSynced is null.
            var loginItem = new LoginItem(Guid.NewGuid().ToString(), vaultUuid, Guid.NewGuid().ToString(),
                null, createdVaultItemKeyId, dateSynced: null, metadata: metadata, content: encryptedLoginContent);

            VaultService.InsertVaultItem(loginItem);
        }

        private void ExecuteGoBackCommand()
        {
            NavigateBack();
        }

        private void ExecuteGeneratePasswordCommand()
        {
            // Character mode ignores Words and Separator, and passphrase mode ignores Length and
            // the three counts.
            if (IsCharacterPassword)
            {
                GeneratedPassword = PasswordService.GeneratePassword(Length, Digits, Capitals, Symbols);
            }
            else
            {
                GeneratedPassword = PasswordService.GeneratePassphrase(Words, Separator);
            }
        }

        public void GetPasswordGeneratorSettings()
        {
            // Values are assigned through the public setters, so each changed value regenerates
            // the password and may clamp the counts. Because Symbols is set after Digits and
            // Capitals, its setter can lower the just-loaded Digits or Capitals if the saved
            // counts exceed Length.
            var settings = PasswordService.UserConfiguration;

            IsCharacterPassword = settings.IsCharacterPassword;
            Length = settings.Length;
            Digits = settings.Digits;
            Capitals = settings.Capitals;
            Symbols = settings.Symbols;
            Words = settings.Words;
            Separator = settings.Separator;
        }

        public PasswordGeneratorViewModel(INavigationService navigationService, IPasswordService passwordService, IVaultService vaultService, IHostResolverService hostResolver, IVaultItemService vaultItemService) : base(navigationService)
        {
            PasswordService = passwordService;
            VaultService = vaultService;
            HostResolverService = hostResolver;
            VaultItemService = vaultItemService;

            // Backing fields are written directly, so construction triggers no generation or
            // notification, and GeneratedPassword stays null until OnNavigatedTo.
            var userSettings = PasswordService.UserConfiguration;

            _isCharacterPassword = userSettings.IsCharacterPassword;
            _length = userSettings.Length;
            _digits = userSettings.Digits;
            _capitals = userSettings.Capitals;
            _symbols = userSettings.Symbols;
            _words = userSettings.Words;
            _separator = userSettings.Separator;

            _separators = new ObservableCollection<PasswordSeparator>();
            // The five separator choices come from casting 0 through 4 to PasswordSeparatorType.
            for (int i = 0; i < 5; i++)
            {
                _separators.Add(new PasswordSeparator((PasswordSeparatorType) i));
            }
        }

        protected override void OnNavigatedTo(object param)
        {
            base.OnNavigatedTo(param);
            switch (param)
            {
                // A string parameter is treated as the page URL and enables the use-password
                // action; any other parameter, including null, hides it and clears PageUrl.
                case String pageUrl:
                {
                    ShowUsePassword = true;
                    PageUrl = pageUrl;
                    break;
                }
                default:
                    ShowUsePassword = false;
                    PageUrl = null;
                    break;
            }

            // Each time the page is shown, a new password replaces the previous one.
            ExecuteGeneratePasswordCommand();
        }
    }
}
