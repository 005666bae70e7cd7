/*
 * Drives the vault unlock screen shared by every window type: UnlockVaultAsync first tries to open
 * the local vault with the typed password and, on failure, picks a recovery path from the error
 * type and subtype. The recovery paths are re-login with a new or the same password, soft logout,
 * full logout, or a wrong-password message that counts toward a limit. AuthenticateWithServerAsync
 * separately checks the stored auth tokens and, when they are usable, runs the device-key and
 * key-ring checks. Derived classes supply the window type and the three navigation targets, and
 * can react to the LoggedOut event, which is subscribed on load and removed on unload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Client;
using ObroRia.Models.Network;
using ObroRia.ViewModels.Resources;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Shared
{
    public abstract class UnlockVaultViewModelBase : NavigationViewModel
    {
        /// <summary>
        /// Number of counted failures after which ErrorAttempt forces a soft logout.
        /// </summary>
        private const int MAX_ATTEMPTS = 10;

        /// <summary>
        /// Messages chosen at random from the fourth counted failure onward; the first three
        /// failures use fixed messages.
        /// </summary>
        private static readonly string[] ErrorStrings =
        {
            Resources.ErrorStrings.WrongPasswordRandom1,
            Resources.ErrorStrings.WrongPasswordRandom2,
            Resources.ErrorStrings.WrongPasswordRandom3,
            Resources.ErrorStrings.WrongPasswordRandom4
        };

        /// <summary>
        /// Token-check error subtypes treated as "server not reachable":
        /// AuthenticateWithServerAsync ignores them instead of logging in again or logging out.
        /// </summary>
        private static readonly ISet<ErrorSubType> ServerUnavailableErrors = new HashSet<ErrorSubType>
        {
            ErrorSubType.NetworkTimedOut,
            ErrorSubType.MetadataUpdateServerBadRequest,
            ErrorSubType.AccountInvalidOrNoConnection,
            ErrorSubType.CipherFromServerBadRequest,
            ErrorSubType.NoAuthTokens
        };

        private UnlockState _unlockState;
        private int _unlockAttempts;
        private string _validationSummary;
        private bool _isLoading;
        private bool _isSubmittable;
        private RelayCommand _activatedCommand;
        private RelayCommand _logoutCommand;

        /// <summary>
        /// Selects which diagnostics event GetUnlockEvent reports for a successful unlock.
        /// </summary>
        protected abstract WindowType WindowType { get; }
        protected abstract void UnlockNavigation(object parameter = null);
        protected abstract void SoftLogoutNavigation(object parameter = null);
        protected abstract void LoginNavigation(object parameter = null);

        protected IVaultService VaultService { get; }
        protected IAccountInfoService AccountInfoService { get; }
        protected IAuthenticationService AuthenticationService { get; }
        protected IApiClientService ApiClientService { get; }
        protected IDiagnosticService Diagnostics { get; }
        public UnlockState UnlockState
        {
            get => _unlockState;
            set
            {
                if (value != _unlockState)
                {
                    _unlockState = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int UnlockAttempts
        {
            get => _unlockAttempts;
            set
            {
                if (value != _unlockAttempts)
                {
                    _unlockAttempts = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string ValidationSummary
        {
            get => _validationSummary;
            set
            {
                if (value != _validationSummary)
                {
                    _validationSummary = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            // Private setter: the flag is raised for the length of an unlock so that
            // UnlockVaultAsync rejects a second submit while one is running.
            private set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsSubmittable
        {
            get => _isSubmittable;
            set
            {
                if (value != _isSubmittable)
                {
                    _isSubmittable = value;
                    RaisePropertyChanged();
                }
            }
        }

        public RelayCommand ActivatedCommand => _activatedCommand ?? (_activatedCommand = new RelayCommand(ExecuteActivatedCommand));

        public RelayCommand LogoutCommand => _logoutCommand ?? (_logoutCommand = new RelayCommand(Logout));

        protected UnlockVaultViewModelBase(
            INavigationService navigationService,
            IVaultService vaultService,
            IAccountInfoService accountInfoService,
            IAuthenticationService authenticationService,
            IApiClientService apiClientService,
            IDiagnosticService diagnostics
        ) : base(navigationService)
        {
            VaultService = vaultService;
            AccountInfoService = accountInfoService;
            AuthenticationService = authenticationService;
            ApiClientService = apiClientService;
            Diagnostics = diagnostics;
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            // Subscribed here and removed in ExecuteUnloadCommand, so the handler only fires while
            // the view is loaded.
            AuthenticationService.LoggedOut += AuthenticationService_LoggedOut;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            AuthenticationService.LoggedOut -= AuthenticationService_LoggedOut;
        }

        private void AuthenticationService_LoggedOut(object sender, EventArgs e)
        {
            OnLoggedOut();
        }

        /// <summary>
        /// Hook for derived classes; it does nothing here.
        /// </summary>
        protected virtual void OnLoggedOut()
        { }

        /// <summary>
        /// Unlocks the vault.
        /// </summary>
        /// <returns>
        ///    true - if unlock was successful and the vault can be unlocked, otherwise false.
        /// </returns>
        public async Task<bool> UnlockVaultAsync(DisposableString password)
        {
            // A call while an earlier unlock is still running, or while the input is not
            // submittable, does nothing and reports failure.
            if (IsLoading || !IsSubmittable)
            {
                return false;
            }

            IsLoading = true;
            ClearValidationSummary();
            Result unlockResult = VaultService.UnlockVault(password);
            if (!unlockResult.IsSuccess)
            {
                // The server is asked whether the login changed only after the local unlock fails;
                // a changed login takes priority over every local error kind.
                Result<bool> loginChangedResult = await ApiClientService.GetLoginChangedAsync();
                bool loginChanged = loginChangedResult.Value;
                if (loginChangedResult.IsSuccess && loginChanged)
                {
                    // LoginWithNewPasswordAsync and LoginAsync clear IsLoading themselves, so
                    // these early returns leave it reset.
                    return await LoginWithNewPasswordAsync(AccountInfoService.GetCurrentAccount(), password);
                }
                if (unlockResult.Error.Type == ErrorType.PasswordFailure && unlockResult.Error.SubType == ErrorSubType.LocalPasswordChanged)
                {
                    return await LoginAsync(AccountInfoService.GetCurrentAccount(), password);
                }
                if (unlockResult.Error.Type == ErrorType.PasswordFailure && unlockResult.Error.SubType == ErrorSubType.GlobalPasswordChanged)
                {
                    // No return here, so execution continues into the branch below;
                    // PasswordFailure is neither Encryption nor Database, so the generic message
                    // is also set and counted as an attempt.
                    SoftLogout();
                }
                // Encryption errors are the wrong-password case and get the escalating attempt
                // messages.
                if (unlockResult.Error.Type == ErrorType.Encryption)
                {
                    // show the "try again" dialog which is shown whenever we get a wrong password
                    ErrorAttempt();
                } 
                else if (unlockResult.Error.Type == ErrorType.Database && unlockResult.Error.SubType == ErrorSubType.LoadFailed)
                {
                    // A database that fails to load sends the user to the login screen with the
                    // missing-database message.
                    await LogoutAsync();
                }
                else
                {
                    // any other error we don't have dedicated strings for is catched with this message
                    ErrorAttempt(Resources.ErrorStrings.Generic);
                }
                IsLoading = false;
                return false;
            }
            // Success clears the failure count, so the limit applies only to consecutive failures.
            Diagnostics.TrackEvent(GetUnlockEvent());
            UnlockState = UnlockState.Success;
            UnlockAttempts = 0;
            IsLoading = false;

            return true;
        }

        /// <summary>
        /// Validate tokens and authenticate with Http client if available and it's possible.
        /// </summary>
        public async Task AuthenticateWithServerAsync(DisposableString password)
        {
            // Only subtypes outside ServerUnavailableErrors lead to action; an unavailable server
            // leaves the session untouched and skips the key checks.
            Result result = await AuthenticationService.CheckAuthTokenAsync();
            if (!result.IsSuccess && !ServerUnavailableErrors.Contains(result.Error.SubType))
            {
                if ((result.Error.Type == ErrorType.Database && result.Error.SubType == ErrorSubType.AccountDoesntExist) ||
                    (result.Error.Type == ErrorType.AutoFillApi && result.Error.SubType == ErrorSubType.AccessTokenMissing))
                {
                    // A missing account or missing access token cannot be repaired by logging in
                    // again, so the user is soft-logged out.
                    SoftLogout();
                }
                else
                {
                    // Any other token error is retried with a full login using the typed password;
                    // if that login fails, LoginAsync soft-logs out.
                    await LoginAsync(AccountInfoService.GetCurrentAccount(), password);
                }
            }
            else if (result.IsSuccess)
            {
                // Both checks run only after a successful token check, in this order: device key
                // first, then key-ring hash.
                await AuthenticationService.ValidateNewDeviceKeyAsync(password);
                await AuthenticationService.ValidateKeyRingHashAsync(password);
            }
        }

        // wrapped as a function to make it testable
        public string GetUnlockEvent()
        {
            // Popup and AutoFill share one event; an unlisted window type falls back to the
            // main-window event.
            switch (WindowType)
            {
                case WindowType.Main:
                    return ClientEvent.VaultUnlock;
                case WindowType.Extension:
                    return ClientEvent.VaultUnlockExtension;
                case WindowType.Widget:
                    return ClientEvent.VaultUnlockWidget;
                case WindowType.Popup:
                case WindowType.AutoFill:
                    return ClientEvent.VaultUnlockPopup;
                default:
                    return ClientEvent.VaultUnlock;
            }
        }


        /// <summary>
        /// This is a triggerable navigation to the Application
        /// </summary>
        public void NavigateToApp()
        {
            // Navigation happens only when the vault is already unlocked, so calling this from a
            // locked state is a no-op.
            if (VaultService.GetVaultStatus() == VaultStatus.Unlocked)
            {
                UnlockNavigation();
            }
        }

        public void Unload()
        {
        }

        private void ExecuteActivatedCommand()
        {
            // Same check as NavigateToApp: when the window is activated and the vault was already
            // unlocked elsewhere, this view skips the password prompt.
            if (VaultService.GetVaultStatus() == VaultStatus.Unlocked)
            {
                UnlockNavigation();
            }
        }

        private void ErrorAttempt(string message = null)
        {
            // An explicit message replaces the attempt-based text but still counts as a failed
            // attempt below.
            if (!string.IsNullOrEmpty(message))
            {
                ValidationSummary = message;
            }
            else
            {
                // Reads the count before it is incremented: a count of 0 shows the first message,
                // 1 the second, 2 the third, and 3 or more a random entry from ErrorStrings.
                switch (UnlockAttempts)
                {
                    case 0:
                        ValidationSummary = Resources.ErrorStrings.WrongPasswordAttempt1;
                        break;
                    case 1:
                        ValidationSummary = Resources.ErrorStrings.WrongPasswordAttempt2;
                        break;
                    case 2:
                        ValidationSummary = Resources.ErrorStrings.WrongPasswordAttempt3;
                        break;
                    default:
                        ValidationSummary = ErrorStrings[new Random().Next(0, ErrorStrings.Length)];
                        break;
                }
            }
            UnlockState = UnlockState.Error;
            // Example: failures leave the count at 1, 2, up to 10; at 10 SoftLogout runs and
            // resets the count to 0.
            UnlockAttempts++;

            if (UnlockAttempts >= MAX_ATTEMPTS)
            {
                SoftLogout();
            }
        }

        public void ClearValidationSummary()
        {
            ValidationSummary = "";
        }


        private async Task<bool> LoginAsync(string email, DisposableString password)
        {
            IsLoading = true;
            // The last argument is false here and true in LoginWithNewPasswordAsync; the two
            // methods differ in that flag and in how a failed login is handled.
            Result result = await AuthenticationService.LoginAsync(email, password, null, false);
            if (!result.IsSuccess)
            {
                // A failed re-login with the unchanged password ends the session instead of
                // counting as a wrong attempt.
                SoftLogout(Resources.ErrorStrings.SoftLogout);
                IsLoading = false;
                return false;
            }

            // After a successful login, the vault is unlocked again with the same password; a
            // failure here counts as a wrong attempt.
            Result vaultResult = VaultService.UnlockVault(password);
            if (!vaultResult.IsSuccess)
            {
                ErrorAttempt();
                IsLoading = false;
                return false;
            }
            UnlockAttempts = 0;
            IsLoading = false;
            UnlockState = UnlockState.Success;
            return true;
        }

        private async Task<bool> LoginWithNewPasswordAsync(string email, DisposableString password)
        {
            IsLoading = true;
            Result result = await AuthenticationService.LoginAsync(email, password, null, true);
            if (!result.IsSuccess)
            {
                // Unlike LoginAsync, a failed login after a password change counts as a wrong
                // attempt and does not log out.
                ErrorAttempt();
                IsLoading = false;
                return false;
            }

            Result vaultResult = VaultService.UnlockVault(password);
            if (!vaultResult.IsSuccess)
            {
                ErrorAttempt();
                IsLoading = false;
                return false;
            }
            UnlockAttempts = 0;
            IsLoading = false;
            UnlockState = UnlockState.Success;
            return true;
        }

        private async Task LogoutAsync()
        {
            UnlockAttempts = 0;
            // Navigation to the login screen happens before the service logout is awaited, so the
            // screen changes even while the logout is still in progress.
            LoginNavigation(Resources.ErrorStrings.MissingDatabasePassword);
            await AuthenticationService.LogoutAsync();
        }

        private void Logout()
        {
            // The count reset and navigation run inside the callback carried by the message, not
            // here; they happen when the message's receiver invokes it.
            MessengerInstance.Send(new Messages.LogoutMessage(() =>
            {
                UnlockAttempts = 0;
                LoginNavigation();
            }));
        }

        private void SoftLogout(string message = null)
        {
            // Clearing the count stops a later session from inheriting earlier failures.
            UnlockAttempts = 0;
            AuthenticationService.SoftLogout();
            SoftLogoutNavigation();
        }

        protected virtual void ResetState()
        {
            // Returns the view to its idle unlocked state with no message, no failures and no
            // loading indicator.
            UnlockState = UnlockState.Unlocked;
            ValidationSummary = "";
            UnlockAttempts = 0;
            IsLoading = false;
        }
    }
}
