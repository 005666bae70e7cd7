/*
 * Drives the client's account lifecycle: creating an account, logging in over SRP, changing
 * password, email or device key, checking the password, and full or soft logout. Each operation
 * returns a Result and stops at its first failing step, handing that failure back to the caller.
 * This class holds no session state of its own; it reads and writes the current account, key ring,
 * device key, auth token, transport key and logged-in flag through the account info service.
 * Password, email and device-key changes all run through UpdateCredentialsAsync, which rebuilds
 * the SRP verifier and re-wraps the key ring, sends both to the server, stores them, and then logs
 * in again with the new credentials.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Encryption;
using ObroRia.Models;
using ObroRia.Models.Network;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    internal class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Raised by LogoutAsync after both the server call and the local wipe have run, whether or
        /// not either succeeded.
        /// </summary>
        public event EventHandler<EventArgs> LoggedOut;
        /// <summary>
        /// Raised by SoftLogout after both of its steps have run, whatever their results.
        /// </summary>
        public event EventHandler<EventArgs> SoftLoggedOut;
        /// <summary>
        /// Raised only when a successful LoginAsync starts from a state where the logged-in flag
        /// was not set.
        /// </summary>
        public event EventHandler<EventArgs> LoggedIn;

        private ISrpAuthService SrpAuthService { get; set; }
        private IAccountInfoInternal AccountInfoService { get; set; }
        private IApiClientService ApiClientService { get; set; }
        private IEncryptionInternal EncryptionService { get; set; }
        private IVaultService VaultService { get; set; }
        private IPersistenceService PersistenceService { get; set; }
        private IDiagnosticService Diagnostics { get; }
        private ILoggerService LoggerService { get; set; }

        public AuthenticationService(
            ISrpAuthService srpAuthService,
            IAccountInfoInternal accountInfoService,
            IApiClientService apiClientService,
            IEncryptionInternal encryptionService,
            IVaultService vaultService,
            IPersistenceService persistenceService,
            IDiagnosticService diagnostics,
            ILoggerService loggerService)
        {
            SrpAuthService = srpAuthService;
            AccountInfoService = accountInfoService;
            ApiClientService = apiClientService;
            EncryptionService = encryptionService;
            VaultService = vaultService;
            PersistenceService = persistenceService;
            Diagnostics = diagnostics;
            LoggerService = loggerService;
        }

        /// <summary>
        /// Any failure from the encryption service's check becomes EmailInvalidFormat, so its own
        /// error detail is not passed on.
        /// </summary>
        public Result ValidateEmail(string email)
        {
            var emailResult = EncryptionService.ValidateEmail(email);
            if (!emailResult.IsSuccess)
            {
                return Result.Failure(ErrorType.Argument, ErrorSubType.EmailInvalidFormat);
            }

            return Result.Success();
        }

        /// <summary>create a new account for the given email and password</summary>
        /// <param name="email">email address</param>
        public async Task<Result> CreateAccountAsync(string email, DisposableString vaultPass)
        {
            // The address is checked first, so a malformed email fails before a device key is
            // generated or the server is contacted.
            var emailValidationResult = ValidateEmail(email);
            if (!emailValidationResult.IsSuccess)
            {
                return emailValidationResult;
            }

            // The device key is generated locally and handed to the server during account
            // creation. It is stored only after the server accepts the account, so a server
            // failure discards it.
            var generateNewDeviceKeyResult = EncryptionService.GenerateNewDeviceKey();
            if (!generateNewDeviceKeyResult.IsSuccess)
            {
                return generateNewDeviceKeyResult;
            }
            var newDeviceKey = generateNewDeviceKeyResult.Value;

            var createAccountResult = await SrpAuthService.CreateAccountAsync(email, vaultPass, newDeviceKey);
            if (!createAccountResult.IsSuccess)
            {
                LoggerService.Log($"AuthenticationService: error while creating account, {createAccountResult.Error}", LogLevel.Error);
                return Result.Failure(createAccountResult.Error);
            }

            // The device key is stored before the current account; if storing the key fails, no
            // current account is set. No login happens here and the logged-in flag is left
            // untouched.
            var setNewDeviceKeyResult = AccountInfoService.SetNewDeviceKey(newDeviceKey);
            if (!setNewDeviceKeyResult.IsSuccess)
            {
                return setNewDeviceKeyResult;
            }

            return AccountInfoService.SetCurrentAccount(email);
        }

        /// <summary>Check whether current auth token is valid</summary>
        public async Task<Result> CheckAuthTokenAsync()
        {
            var email = AccountInfoService.GetCurrentAccount();
            // A null or empty account name fails as NotLoggedIn without any network call.
            if (string.IsNullOrEmpty(email))
            {
                return Result.Failure(ErrorType.NotAllowed, ErrorSubType.NotLoggedIn);
            }

            var result = await ApiClientService.CheckAuthTokenAsync(email);
            if (!result.IsSuccess)
            {
                return Result.Failure(result.Error);
            }

            // The token returned by the server replaces the stored one, and the setter's result
            // becomes this method's result.
            return AccountInfoService.SetAuthToken(result.Value);
        }

        /// <summary>Re-hash the keyring with current crypto params, if necessary</summary>
        public async Task<Result> ValidateKeyRingHashAsync(DisposableString vaultPass)
        {
            var keyRing = AccountInfoService.GetKeyRing();
            if (keyRing is null)
            {
                return Result.Failure(ErrorType.NotAllowed, ErrorSubType.AccessDenied);
            }

            // A key ring whose OpsLimit is below 1572864 is re-wrapped by changing the password to
            // itself. That path ends in UpdateCredentialsAsync, which writes 1572864 as the new
            // limit. For example, OpsLimit 524288 triggers the rewrap, while 1572864 returns
            // success unchanged.
            if (keyRing.WorkFactors.OpsLimit < 1572864)
            {
                return await ChangePasswordInternalAsync(vaultPass, vaultPass);
            }

            return Result.Success();
        }

        /// <summary>Set newDeviceKey if it hasn't been set already, required migration for early alpha clients</summary>
        public async Task<Result> ValidateNewDeviceKeyAsync(DisposableString vaultPass)
        {
            var newDeviceKey = AccountInfoService.GetNewDeviceKey();
            // A non-empty stored key means the migration has already run; null or empty both go on
            // to migrate.
            if (!string.IsNullOrEmpty(newDeviceKey))
            {
                return Result.Success();
            }

            LoggerService.Log($"AuthenticationService: migrating new device key");
            Diagnostics.TrackEvent(ClientEvent.MigrateNewDeviceKey);
            var generateNewDeviceKeyResult = EncryptionService.GenerateNewDeviceKey();
            if (!generateNewDeviceKeyResult.IsSuccess)
            {
                return Result.Failure(generateNewDeviceKeyResult.Error);
            }

            // ChangeNewDeviceKeyAsync keeps the same password and reads the stored key as the
            // current one. Here that key is missing, so "" is used in its place. A failure is
            // logged and still returned.
            var changeNewDeviceKeyResult = await ChangeNewDeviceKeyAsync(vaultPass, generateNewDeviceKeyResult.Value);
            if (!changeNewDeviceKeyResult.IsSuccess)
            {
                LoggerService.Log($"AuthenticationService: migrate new device key failed, {changeNewDeviceKeyResult.Error}", LogLevel.Error);
            }

            return changeNewDeviceKeyResult;
        }

        /// <summary>
        /// A virtual pass-through that UpdateCredentialsAsync uses for its re-login, so a subclass
        /// can intercept it. It passes no forceUpdateKeyring, so a stored key ring is reused.
        /// </summary>
        protected internal virtual async Task<Result> LoginInternalAsync(string email, DisposableString vaultPass,
            string newDeviceKey)
        {
            return await LoginAsync(email, vaultPass, newDeviceKey);
        }

        /// <summary>login with the provided email and password, sets session data and retrieves new keyring from the server</summary>
        /// <param name="email">email address</param>
        /// <param name="vaultPass">password</param>
        /// <param name="forceUpdateKeyring">True to update the keyring even if one already exists</param>
        public async Task<Result> LoginAsync(string email, DisposableString vaultPass, string? newDeviceKey = null, bool forceUpdateKeyring = false)
        {
            // An explicit key takes precedence over the stored one. If both are null, the method
            // fails before contacting the server.
            newDeviceKey = newDeviceKey ?? AccountInfoService.GetNewDeviceKey();
            if (newDeviceKey is null)
            {
                return Result.Failure(ErrorType.Argument, ErrorSubType.NullNewDeviceKey);
            }

            // Captured before any session state changes, so LoggedIn fires only on a move from
            // logged out to logged in.
            var isInitialLogin = !AccountInfoService.IsLoggedIn();
            var loginResult = await SrpAuthService.LoginAsync(email, vaultPass, newDeviceKey);
            if (!loginResult.IsSuccess)
            {
                LoggerService.Log($"AuthenticationService: failed to login, {loginResult.Error}");
                return Result.Failure(loginResult.Error);
            }

            var setCurrentAccountResult = AccountInfoService.SetCurrentAccount(email);
            if (!setCurrentAccountResult.IsSuccess)
            {
                return setCurrentAccountResult;
            }

            // Nonces from any earlier session are cleared and re-initialised before the key ring
            // fetch and the encryption setup.
            AccountInfoService.ClearTransportNonces();
            EncryptionService.InitTransportNonces(null);

            var keyRing = AccountInfoService.GetKeyRing();
            // A stored key ring is reused unless forceUpdateKeyring is set. After
            // UpdateCredentialsAsync stores a re-wrapped key ring, the re-login skips the fetch
            // and opens that key ring with the new password.
            if (keyRing is null || forceUpdateKeyring)
            {
                // these must be set so that we're authorized to fetch key ring
                AccountInfoService.TriggerDeviceIdChanged(loginResult.Value.DeviceId);
                AccountInfoService.TriggerTransportKeyChanged(loginResult.Value.TransportKey);
                AccountInfoService.TriggerAuthTokenChanged(loginResult.Value.AuthToken);
                var keyRingResult = await ApiClientService.GetKeyRingAsync();
                if (!keyRingResult.IsSuccess)
                {
                    return Result.Failure(keyRingResult.Error);
                }

                // The fetched key ring is stored before InitEncryption runs, so it stays stored
                // even if the password then fails to open it.
                AccountInfoService.SetKeyRing(keyRingResult.Value);
                keyRing = keyRingResult.Value;
            }

            // Opens the key ring with the password and device key. On failure nothing below runs,
            // but the current account set above remains.
            var initEncryptionResult = EncryptionService.InitEncryption(keyRing, vaultPass, newDeviceKey);
            if (!initEncryptionResult.IsSuccess)
            {
                return initEncryptionResult;
            }

            // The array is built eagerly, so all five setters run even if an earlier one fails.
            // The lazy Where is evaluated by both Count and First, and the first failure in array
            // order is returned.
            var firstUnsuccessfulResult = new[]
            {
                AccountInfoService.SetNewDeviceKey(newDeviceKey),
                AccountInfoService.SetDeviceId(loginResult.Value.DeviceId),
                AccountInfoService.SetTransportKey(loginResult.Value.TransportKey),
                AccountInfoService.SetAuthToken(loginResult.Value.AuthToken),
                AccountInfoService.SetIsLoggedIn(true)
            }.Where(r => !r.IsSuccess);
            if (firstUnsuccessfulResult.Count() > 0)
            {
                return firstUnsuccessfulResult.First();
            }

            // The vault timeout is reset only after every session value has been stored
            // successfully.
            VaultService.ResetVaultTimeout();
            LoggerService.Log($"AuthenticationService: Account logged in");

            if (isInitialLogin)
            {
                LoggedIn?.Invoke(this, EventArgs.Empty);
            }

            return Result.Success();
        }

        /// <summary>make a logout call to the server, wipe user data</summary>
        public async Task<Result> LogoutAsync()
        {
            LoggerService.Log($"AuthenticationService: Account logged out");
            // The local wipe runs even if the server logout fails.
            var logoutResult = await ApiClientService.LogoutAsync();
            var wipeLocalDataResult = WipeLocalData();

            LoggedOut?.Invoke(this, EventArgs.Empty);

            // A server error takes precedence in the returned result; a wipe error is returned
            // only when the server call succeeded.
            if (!logoutResult.IsSuccess)
            {
                return logoutResult;
            }

            return wipeLocalDataResult;
        }

        /// <summary>
        /// A virtual pass-through used by the password, email and device-key change paths, so a
        /// subclass can intercept the shared update.
        /// </summary>
        protected internal virtual async Task<Result> UpdateCredentialsInternalAsync(DisposableString vaultPass, DisposableString newPassword, string newDeviceKey, string updatedNewDeviceKey, string newEmail)
        {
            return await UpdateCredentialsAsync(vaultPass, newPassword, newDeviceKey, updatedNewDeviceKey, newEmail);
        }

        /// <summary>Update the (server side) version of the email and password</summary>
        /// <param name="vaultPass">Current password</param>
        /// <param name="newPassword">New password, or the same if not changing</param>
        /// <param name="newDeviceKey">Current new device key</param>
        /// <param name="updatedNewDeviceKey">New deviceKey or the same if not changing</param>
        /// <param name="newEmail">New email address</param>
        internal async Task<Result> UpdateCredentialsAsync(DisposableString vaultPass, DisposableString newPassword, string newDeviceKey, string updatedNewDeviceKey, string newEmail)
        {
            // The key ring is required because it is re-wrapped under the new credentials.
            var keyRing = AccountInfoService.GetKeyRing();
            if (keyRing is null)
            {
                return Result.Failure(ErrorType.NotAllowed, ErrorSubType.AccessDenied);
            }

            // The verifier is built from the new email, password and device key so the server can
            // authenticate the re-login below. The same two constants go to ChangePassphrase, so
            // the verifier and the key ring use matching work factors.
            var srpVerifierResult = EncryptionService.CalculateSrpVerifier(newEmail, newPassword, updatedNewDeviceKey, 1572864, 16777216);
            if (!srpVerifierResult.IsSuccess)
            {
                return Result.Failure(srpVerifierResult.Error);
            }

            // Opens the key ring with the current password and device key, and locks it again with
            // the new ones.
            var newKeyRingKdfResult = EncryptionService.ChangePassphrase(keyRing, vaultPass, newDeviceKey, newPassword, updatedNewDeviceKey,1572864, 16777216);
            if (!newKeyRingKdfResult.IsSuccess)
            {
                return Result.Failure(newKeyRingKdfResult.Error);
            }
            var newKeyRing = newKeyRingKdfResult.Value;

            // Nothing local has changed before this call succeeds, so a server failure leaves the
            // stored session as it was.
            var updateCredentialsResult = await ApiClientService.UpdateCredentialsAsync(newEmail, newKeyRing, srpVerifierResult.Value);
            if (!updateCredentialsResult.IsSuccess)
            {
                return updateCredentialsResult;
            }

            // These setter results are ignored. The new key ring is stored before the re-login so
            // LoginAsync finds it and does not fetch one.
            AccountInfoService.SetAuthToken(updateCredentialsResult.Value);
            AccountInfoService.SetKeyRing(newKeyRing);
            AccountInfoService.SetNewDeviceKey(updatedNewDeviceKey);

            // A full login with the new email, password and device key. It also makes the new
            // email the current account, and its result is the method's result.
            return await LoginInternalAsync(newEmail, newPassword, updatedNewDeviceKey);
        }

        protected internal virtual async Task<Result> ChangePasswordInternalAsync(DisposableString vaultPass,
            DisposableString newPassword)
        {
            return await ChangePasswordAsync(vaultPass, newPassword);
        }

        /// <summary>Change password for the current account</summary>
        /// <param name="vaultPass">Current password</param>
        /// <param name="newPassword">New password</param>
        public async Task<Result> ChangePasswordAsync(DisposableString vaultPass, DisposableString newPassword)
        {
            var email = AccountInfoService.GetCurrentAccount();
            // Only null counts as not logged in here; an empty account name goes through to the
            // update.
            if (email is null)
            {
                return Result.Failure(ErrorType.NotAllowed, ErrorSubType.NotLoggedIn);
            }

            var newDeviceKey = AccountInfoService.GetNewDeviceKey();
            if (newDeviceKey is null)
            {
                return Result.Failure(ErrorType.Argument, ErrorSubType.NullNewDeviceKey);
            }

            // Passing the same device key as both current and updated means only the password
            // changes.
            return await UpdateCredentialsInternalAsync(vaultPass, newPassword, newDeviceKey, newDeviceKey, email);
        }

        /// <summary>Change newDeviceKey for the current account</summary>
        internal async Task<Result> ChangeNewDeviceKeyAsync(DisposableString password, string updatedNewDeviceKey)
        {
            var email = AccountInfoService.GetCurrentAccount();
            if (email is null)
            {
                return Result.Failure(ErrorType.NotAllowed, ErrorSubType.NotLoggedIn);
            }

            // A missing key becomes "" as the current key; this is what the device-key migration
            // path passes.
            var newDeviceKey = AccountInfoService.GetNewDeviceKey() ?? "";

            // Passing the same password as both old and new means only the device key changes.
            return await UpdateCredentialsInternalAsync(password, password, newDeviceKey, updatedNewDeviceKey, email);
        }

        /// <summary>Change email address for the current account</summary>
        /// <param name="password">Current password</param>
        /// <param name="newEmail">New email address</param>
        public async Task<Result> ChangeEmailAsync(DisposableString password, string newEmail)
        {
            var newDeviceKey = AccountInfoService.GetNewDeviceKey();
            if (newDeviceKey is null)
            {
                return Result.Failure(ErrorType.Argument, ErrorSubType.NullNewDeviceKey);
            }

            // Keeps both password and device key and changes only the email. There is no
            // current-account check here; UpdateCredentialsAsync still requires a stored key ring.
            return await UpdateCredentialsInternalAsync(password, password, newDeviceKey, newDeviceKey, newEmail);
        }

        /// <summary>Soft logged path of logout, intended for slash screen and ui limbo space between login and choose password page.
        /// also locks the vault</summary>
        public Result SoftLogout()
        {
            LoggerService.Log($"AuthenticationService: Account soft logged out");
            // Both steps run before the event. A soft-wipe failure is returned ahead of a
            // vault-lock failure.
            var softWipeAccountInfoResult = AccountInfoService.SoftWipeAccountInfo();
            var lockVaultResult = VaultService.LockVault();

            SoftLoggedOut?.Invoke(this, EventArgs.Empty);

            if (!softWipeAccountInfoResult.IsSuccess)
            {
                return softWipeAccountInfoResult;
            }

            return lockVaultResult;
        }

        /// <summary>wipe keyring / vault / persistence data</summary>
        public Result WipeLocalData()
        {
            // The array is built eagerly, so all three cleanup steps run in order (lock, delete,
            // erase) even when one of them fails.
            var failedResults = new[] {
                VaultService.LockVault(),
                VaultService.DeleteDB(),
                PersistenceService.Erase(),
            }.Where(r => !r.IsSuccess).ToList();

            // No failures returns success, and one failure is returned with its detail. Two or
            // three failures collapse into a generic Unknown; for example, DeleteDB and Erase both
            // failing gives Unknown.
            return failedResults.Count switch
            {
                0 => Result.Success(),
                1 => failedResults.First(),
                _ => Result.Failure(ErrorType.Unknown)
            };
        }

        /// <summary>
        /// A local check only, with no server call: the password must open the stored key ring
        /// together with the stored device key. Errors pass through, and any returned value is
        /// discarded.
        /// </summary>
        public Result VerifyPassword(DisposableString password)
        {
            var keyRing = AccountInfoService.GetKeyRing();
            if (keyRing is null)
            {
                return Result.Failure(ErrorType.NotAllowed, ErrorSubType.AccessDenied);
            }

            var newDeviceKey = AccountInfoService.GetNewDeviceKey();
            if (newDeviceKey is null)
            {
                return Result.Failure(ErrorType.Argument, ErrorSubType.NullNewDeviceKey);
            }

            var verifyPasswordResult = EncryptionService.VerifyPassphrase(keyRing, password, newDeviceKey);
            if (!verifyPasswordResult.IsSuccess)
            {
                return Result.Failure(verifyPasswordResult.Error);
            }

            return Result.Success();
        }
    }
}
