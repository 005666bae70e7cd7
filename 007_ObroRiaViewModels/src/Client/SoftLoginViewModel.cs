/*
 * Handles signing back in after a soft logout. The account's email and any stored new-device key
 * are prefilled, and LoginAsync authenticates, unlocks the vault and moves to the home page. A
 * failed login shows a validation message and a failed unlock logs the user out; both failures are
 * recorded in diagnostics. IsLoading guards against overlapping attempts and is reset on each
 * normal exit past the guard. The account service's soft-login flag picks the prompt shown on
 * arrival and decides whether a new vault database is created; the flag is cleared after success.
 */
using System.Threading.Tasks;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;

using ObroRia.Common;
using ObroRia.Models.Network;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    public class SoftLoginViewModel : AuthenticationViewModel
    {
        IAccountInfoService AccountInfo { get; }
        IEncryptionService Encryption { get; }
        IDiagnosticService Diagnostics { get; }
        int Attempts { get; set; }
        static readonly int MAX_ATTEMPTS = 10;
        string _newDeviceKey;

        string NewDeviceKey
        {
            get => _newDeviceKey;

            set
            {
                if (value != _newDeviceKey)
                {
                    _newDeviceKey = value;
                    // Any change to the raw key recomputes the formatted copy shown in the view.
                    FormattedNewDeviceKey = FormatNewDeviceKey(_newDeviceKey);
                }
            }
        }

        string _formattedNewDeviceKey;

        public string FormattedNewDeviceKey
        {
            get => _formattedNewDeviceKey;

            set
            {
                if (value != _formattedNewDeviceKey)
                {
                    _formattedNewDeviceKey = value;
                    RaisePropertyChanged();
                }
            }
        }

        bool _hasNewDeviceKey;

        public bool HasNewDeviceKey
        {
            get => _hasNewDeviceKey;

            private set
            {
                if (value != _hasNewDeviceKey)
                {
                    _hasNewDeviceKey = value;
                    RaisePropertyChanged();
                }
            }
        }

        RelayCommand _logoutCommand;

        public RelayCommand LogoutCommand =>
            _logoutCommand ?? (_logoutCommand = new RelayCommand(ExecuteLogoutCommand));

        public SoftLoginViewModel(INavigationService navigationService,
            IAccountInfoService accountInfo,
            IEncryptionService encryption,
            IAuthenticationService authenticationService,
            IVaultService vaultService,
            IDiagnosticService diagnostics) : base(navigationService, authenticationService, vaultService)
        {
            AccountInfo = accountInfo;
            Encryption = encryption;
            Diagnostics = diagnostics;
            // Falls back to an empty string so Email is not null when there is no current account.
            Email = AccountInfo.GetCurrentAccount() ?? "";
            NewDeviceKey = AccountInfo.GetNewDeviceKey();
            // Computed once here from the stored key. VerifyNewDeviceKey changes the key but not
            // this flag.
            HasNewDeviceKey = !string.IsNullOrEmpty(NewDeviceKey);
            Attempts = 0;
        }

        /// <summary>
        /// Only a key the encryption service accepts replaces the current one. A rejected key
        /// leaves NewDeviceKey unchanged and returns false.
        /// </summary>
        public bool VerifyNewDeviceKey(string newDeviceKey)
        {
            Result result = Encryption.VerifyNewDeviceKey(newDeviceKey);

            if (result.IsSuccess)
            {
                NewDeviceKey = newDeviceKey;
            }

            return result.IsSuccess;
        }

        public async Task LoginAsync(DisposableString password)
        {
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;

            Result result = await AuthenticationService.LoginAsync(Email, password, NewDeviceKey, forceUpdateKeyring: false);

            if (!result.IsSuccess)
            {
                Diagnostics.TrackEventUnauthenticated(ClientEvent.LoginAfterSoftLogoutFailure, result.Error.ToString());
                ValidationSummary = GetLoginValidationMessage(result.Error);
                IsLoading = false;
                return;
            }

            // On a soft login the vault database is created before UnlockVault runs.
            if (AccountInfo.IsSoftLogin())
            {
                VaultService.CreateDB();
            }

            // The same password unlocks the vault after the server login succeeds. If unlocking
            // fails, the session just opened is logged out rather than left half signed in.
            result = UnlockVault(password);

            if (!result.IsSuccess)
            {
                Diagnostics.TrackEventUnauthenticated(ClientEvent.LoginAfterSoftLogoutFailure, result.Error.ToString());
                await LogoutAsync();
            }
            else
            {
                Diagnostics.TrackEvent(ClientEvent.LoginAfterSoftLogout, null);
                AccountInfo.SetIsSoftLogin(false);
                Navigate<HomePageViewModel>();
            }

            IsLoading = false;
        }

        /// <summary>
        /// A non-empty string parameter is checked second, so it replaces the soft-login message
        /// when both apply.
        /// </summary>
        protected override void OnNavigatedTo(object param)
        {
            if (AccountInfo.IsSoftLogin())
            {
                ValidationSummary = ErrorStrings.SoftLogin;
            }

            if (param is string navigationMessage && !string.IsNullOrEmpty(navigationMessage))
            {
                ValidationSummary = navigationMessage;
            }
        }

        private async Task LogoutAsync()
        {
            await AuthenticationService.LogoutAsync();
        }

        void ExecuteLogoutCommand()
        {
            MessengerInstance.Send(new LogoutMessage());
        }
    }
}
