/*
 * Keeps the signed-in account's state in the persistence service: email, device id, key ring, auth
 * token, transport key and nonces, login flags and payment info. Each getter reads one key and
 * turns any failed read into null or false, so a caller cannot tell a missing value from a read
 * error. Most setters persist first and raise the matching change event only when the write
 * succeeds. The auth token and transport key go through the encryption service on the way in and
 * on the way out. Payment info is also cached in memory after its first successful read, and
 * SetPaymentInfo compares the old and new flags to decide which events to raise.
 */
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Encryption;
using ObroRia.Models.User;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Implements both the public and the internal account interfaces, so one instance can be
    /// handed out under either type.
    /// </summary>
    internal class AccountInfoService : IAccountInfoService, IAccountInfoInternal
    {
        /// <summary>
        /// SetX methods raise these only after their Persist call succeeds, while
        /// SoftWipeAccountInfo raises them with a null value whatever its deletes return; the
        /// Trigger methods raise them with no write at all.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>> DeviceIdChanged;
        public event EventHandler<ValueChangedEventArgs<string>> CurrentAccountChanged;
        public event EventHandler<ValueChangedEventArgs<KeyRing>> KeyRingChanged;
        public event EventHandler<ValueChangedEventArgs<string>> AuthTokenChanged;
        public event EventHandler<ValueChangedEventArgs<string>> TransportKeyChanged;
        public event EventHandler<ValueChangedEventArgs<TransportNonces>> TransportNoncesChanged;
        public event EventHandler<PaymentInfoChangedEventArgs> IsTrialChanged;
        public event EventHandler<PaymentInfoChangedEventArgs> IsPremiumChanged;

        private IPersistenceService PersistenceService { get; set; }
        private IEncryptionService EncryptionService { get; set; }
        /// <summary>
        /// In-memory copy of payment info: null means not loaded yet or nothing stored, and
        /// GetPaymentInfo fills it on the first successful read.
        /// </summary>
        private PaymentInfo PaymentInfo { get; set; }
		/// <summary>
		/// Persisted flag that SetPaymentInfo sets when a trial ends without premium; a missing or
		/// unreadable value reads as false, and the setter discards the Persist result.
		/// </summary>
		public bool ShowTrialEnded
		{
			get
		{
				var showTrialEnded = PersistenceService.GetObject<bool>(PersistenceKey.ShowTrialEnded);
                if (!showTrialEnded.IsSuccess)
                {
                    return false;
                }
                return showTrialEnded.Value;
    		}

			set
			{
				PersistenceService.Persist(PersistenceKey.ShowTrialEnded, value);
			}
		}

        public AccountInfoService(IPersistenceService persistenceService, IEncryptionService encryptionService)
        {
            this.PersistenceService = persistenceService;
            this.EncryptionService = encryptionService;
        }

        /// <summary>
        /// The current account is the stored email; null when no email is stored or the read fails.
        /// </summary>
        public string GetCurrentAccount()
        {
            var currentEmail = PersistenceService.GetString(PersistenceKey.Email);
            if (!currentEmail.IsSuccess)
            {
                return null;
            }
            return currentEmail.Value;
        }

        public string GetDeviceId()
        {
            var deviceId = PersistenceService.GetString(PersistenceKey.DeviceId);
            if (!deviceId.IsSuccess)
            {
                return null;
            }
            return deviceId.Value;
        }

        /// <summary>
        /// Depends only on the stored email, not on IsLoggedIn; SoftWipeAccountInfo keeps the
        /// email, so this stays true after a soft wipe.
        /// </summary>
        public bool HasAccount()
        {
            return GetCurrentAccount() != null;
        }

        public bool IsLoggedIn()
        {
            // Both the read and the stored value must be true; a missing key gives false.
            var isLoggedIn = PersistenceService.GetObject<bool>(PersistenceKey.IsLoggedIn);
            return isLoggedIn.IsSuccess && isLoggedIn.Value;
        }

        public Result SetIsLoggedIn(bool value)
        {
            return PersistenceService.Persist(PersistenceKey.IsLoggedIn, value);
        }

        public bool IsSoftLogin()
        {
            var isSoftLogin = PersistenceService.GetObject<bool>(PersistenceKey.IsSoftLogin);
            return isSoftLogin.IsSuccess && isSoftLogin.Value;
        }

        /// <summary>
        /// Passing false removes the key rather than storing false; IsSoftLogin reads a missing key
        /// as false, so the flag then reads as false.
        /// </summary>
        public Result SetIsSoftLogin(bool value)
        {
            if (value)
            {
                return PersistenceService.Persist(PersistenceKey.IsSoftLogin, true);
            }

            return PersistenceService.Delete(PersistenceKey.IsSoftLogin);
        }

        public KeyRing GetKeyRing()
        {
            // The key ring is stored as a plain object and does not pass through
            // EncryptionService, unlike the auth token and transport key.
            var keyRing = PersistenceService.GetObject<KeyRing>(PersistenceKey.KeyRing);
            if (!keyRing.IsSuccess)
            {
                return null;
            }

            return keyRing.Value;
        }

        /// <summary>
        /// Read and decrypt are separate steps; a failure in either gives null, so callers only see
        /// that no token is available.
        /// </summary>
        public string GetAuthToken()
        {
            var authToken = PersistenceService.GetObject<EncryptedData>(PersistenceKey.AuthToken);
            if (!authToken.IsSuccess)
            {
                return null;
            }

            var decrypted = EncryptionService.DecryptString(authToken.Value, "");
            if (!decrypted.IsSuccess)
            {
                return null;
            }
            return decrypted.Value;
        }

        public string GetTransportKey()
        {
            var transportKey = PersistenceService.GetObject<EncryptedData>(PersistenceKey.TransportKey);
            if (!transportKey.IsSuccess)
            {
                return null;
            }

            var decrypted = EncryptionService.DecryptString(transportKey.Value, "");
            if (!decrypted.IsSuccess)
            {
                return null;
            }
            return decrypted.Value;
        }

        public Result SetAuthToken(string token)
        {
            // Encrypted before storing; if encryption fails, its failed result is returned and
            // nothing is persisted or raised.
            var encrypted = EncryptionService.Encrypt(token, "");
            if (!encrypted.IsSuccess)
            {
                return encrypted;
            }

            var result = PersistenceService.Persist(PersistenceKey.AuthToken, encrypted.Value);
            if (result.IsSuccess)
            {
                // Subscribers get the plaintext token, not the encrypted form that was stored.
                AuthTokenChanged?.Invoke(this, new ValueChangedEventArgs<string>(token));
            }

            return result;
        }

        /// <summary>
        /// Raises AuthTokenChanged without persisting, so subscribers get the given token even if
        /// it differs from the stored one.
        /// </summary>
        public void TriggerAuthTokenChanged(string token)
        {
            AuthTokenChanged?.Invoke(this, new ValueChangedEventArgs<string>(token));
        }

        public Result SetCurrentAccount(string account)
        {
            var result = PersistenceService.Persist(PersistenceKey.Email, account);
            if (result.IsSuccess)
            {
                CurrentAccountChanged?.Invoke(this, new ValueChangedEventArgs<string>(account));
            }
            return result;
        }

        public Result SetDeviceId(string deviceId)
        {
            var result = PersistenceService.Persist(PersistenceKey.DeviceId, deviceId);
            if (result.IsSuccess)
            {
                DeviceIdChanged?.Invoke(this, new ValueChangedEventArgs<string>(deviceId));
            }

            return result;
        }

        public void TriggerDeviceIdChanged(string deviceId)
        {
            DeviceIdChanged?.Invoke(this, new ValueChangedEventArgs<string>(deviceId));
        }

        public Result SetKeyRing(KeyRing keyRing)
        {
            var result = PersistenceService.Persist(PersistenceKey.KeyRing, keyRing);
            if (result.IsSuccess)
            {
                KeyRingChanged?.Invoke(this, new ValueChangedEventArgs<KeyRing>(keyRing));
            }

            return result;
        }

        /// <summary>
        /// Follows the same encrypt, persist, then notify order as SetAuthToken, and the event
        /// carries the plaintext key.
        /// </summary>
        public Result SetTransportKey(string transportKey)
        {
            var encrypted = EncryptionService.Encrypt(transportKey, "");
            if (!encrypted.IsSuccess)
            {
                return encrypted;
            }

            var result = PersistenceService.Persist(PersistenceKey.TransportKey, encrypted.Value);
            if (result.IsSuccess)
            {
                TransportKeyChanged?.Invoke(this, new ValueChangedEventArgs<string>(transportKey));
            }

            return result;
        }

        public void TriggerTransportKeyChanged(string transportKey)
        {
            TransportKeyChanged?.Invoke(this, new ValueChangedEventArgs<string>(transportKey));
        }

        public TransportNonces GetTransportNonces()
        {
            var vaultNonce = PersistenceService.GetObject<TransportNonces>(PersistenceKey.TransportNonces);
            if (!vaultNonce.IsSuccess)
            {
                return null;
            }
            return vaultNonce.Value;
        }

        public Result SetTransportNonces(TransportNonces nonces)
        {
            var result = PersistenceService.Persist(PersistenceKey.TransportNonces, nonces);
            if (result.IsSuccess)
            {
                TransportNoncesChanged?.Invoke(this, new ValueChangedEventArgs<TransportNonces>(nonces));
            }

            return result;
        }

        /// <summary>
        /// Raises TransportNoncesChanged with null only when the delete succeeds, unlike
        /// SoftWipeAccountInfo, which raises it in every case.
        /// </summary>
        public Result ClearTransportNonces()
        {
            var result = PersistenceService.Delete(PersistenceKey.TransportNonces);
            if (result.IsSuccess)
            {
                TransportNoncesChanged?.Invoke(this, new ValueChangedEventArgs<TransportNonces>(null));
            }

            return result;
        }

        /// <summary>
        /// The new-device key has no change event and is not cleared by SoftWipeAccountInfo.
        /// </summary>
        public string GetNewDeviceKey()
        {
            var nonce = PersistenceService.GetString(PersistenceKey.NewDeviceKey);
            if (!nonce.IsSuccess)
            {
                return null;
            }
            return nonce.Value;
        }

        public Result SetNewDeviceKey(string newDeviceKey)
        {
            return PersistenceService.Persist(PersistenceKey.NewDeviceKey, newDeviceKey);
        }

        /// <summary>
        /// Every delete is attempted even when an earlier one fails, so one bad key does not leave
        /// the rest of the account data behind.
        /// </summary>
        public Result SoftWipeAccountInfo()
        {
            var results = new List<Result>();

            results.Add(PersistenceService.Delete(PersistenceKey.DeviceId));
            // The event fires whatever Delete returned, so listeners are told the value is gone
            // even when the delete failed.
            DeviceIdChanged?.Invoke(this, new ValueChangedEventArgs<string>(null));

            results.Add(PersistenceService.Delete(PersistenceKey.AuthToken));
            AuthTokenChanged?.Invoke(this, new ValueChangedEventArgs<string>(null));

            results.Add(PersistenceService.Delete(PersistenceKey.KeyRing));
            KeyRingChanged?.Invoke(this, new ValueChangedEventArgs<KeyRing>(null));

            results.Add(PersistenceService.Delete(PersistenceKey.TransportKey));
            TransportKeyChanged?.Invoke(this, new ValueChangedEventArgs<string>(null));

            results.Add(PersistenceService.Delete(PersistenceKey.TransportNonces));
            TransportNoncesChanged?.Invoke(this, new ValueChangedEventArgs<TransportNonces>(null));

            // IsLoggedIn is removed without an event; email, new-device key, payment info,
            // soft-login flag and ShowTrialEnded are kept.
            results.Add(PersistenceService.Delete(PersistenceKey.IsLoggedIn));

            // NotFound failures are ignored, so wiping an already wiped store succeeds; any other
            // failure is returned, the first one in delete order (device id, auth token, key ring,
            // transport key, nonces, login flag).
            var errors = results.Where(r => !r.IsSuccess && r.Error.Type != ErrorType.NotFound).ToList();
            if (errors.Count > 0)
            {
                return errors.First();
            }

            return Result.Success();
        }

        /// <summary>
        /// With no payment info available, IsTrial and IsPremium are false and FullVersionUntil is
        /// null.
        /// </summary>
        public bool IsTrial()
        {
            return GetPaymentInfo()?.IsTrial ?? false;
        }

        public bool IsPremium()
        {
            return GetPaymentInfo()?.IsPremium ?? false;
        }

        public DateTime? FullVersionUntil()
        {
            return GetPaymentInfo()?.FullVersionUntil;
        }

        /// <summary>
        /// A failed read is not cached, so each call retries persistence until a value is found;
        /// after that the cache is never re-read here, and only SetPaymentInfo replaces it.
        /// </summary>
        public PaymentInfo GetPaymentInfo()
        {
            if (PaymentInfo != null)
            {
                return PaymentInfo;
            }

            var result = PersistenceService.GetObject<PaymentInfo>(PersistenceKey.PaymentInfo);
            if (!result.IsSuccess)
            {
                return null;
            }
            PaymentInfo = result.Value;
            return result.Value;
        }

        public Result SetPaymentInfo(PaymentInfo paymentInfo)
        {
            // The old value is read before the cache is overwritten, loading it from persistence
            // if needed, so the comparison uses the previous state.
            var oldPaymentInfo = GetPaymentInfo();
            // The cache is replaced before any event fires, so handlers that call GetPaymentInfo,
            // IsTrial or IsPremium already see the new values.
            PaymentInfo = paymentInfo;

            if (oldPaymentInfo != null)
            {
                // Example: old IsTrial true, new IsTrial false and IsPremium false: ShowTrialEnded
                // is set to true and IsTrialChanged fires; IsPremium did not change, so
                // IsPremiumChanged does not fire.
                if (oldPaymentInfo.IsTrial != paymentInfo.IsTrial)
                {
                    if(!paymentInfo.IsPremium && !paymentInfo.IsTrial)
                    {
                        ShowTrialEnded = true;
                    }
                    IsTrialChanged?.Invoke(this, new PaymentInfoChangedEventArgs(paymentInfo.IsTrial, paymentInfo.IsPremium));
                }
                if (oldPaymentInfo.IsPremium != paymentInfo.IsPremium)
                {
                    IsPremiumChanged?.Invoke(this, new PaymentInfoChangedEventArgs(paymentInfo.IsTrial, paymentInfo.IsPremium));
                }
            }
            else
            {
                // With no previous payment info, both events fire regardless of the flag values,
                // and ShowTrialEnded is left alone.
                IsTrialChanged?.Invoke(this, new PaymentInfoChangedEventArgs(paymentInfo.IsTrial, paymentInfo.IsPremium));
                IsPremiumChanged?.Invoke(this, new PaymentInfoChangedEventArgs(paymentInfo.IsTrial, paymentInfo.IsPremium));
            }

            // Persisting happens last, so the cache and the raised events already reflect the new
            // info whatever this Result reports.
            return PersistenceService.Persist(PersistenceKey.PaymentInfo, paymentInfo);
        }

        /// <summary>
        /// Storage key names for the values above; renaming one makes the getters return null or
        /// false for values stored under the old name.
        /// </summary>
        internal static class PersistenceKey
        {
            public static readonly string Email = "account_email";
            public static readonly string KeyRing = "account_keypair";
            public static readonly string DeviceId = "account_device_id";
            public static readonly string AuthToken = "account_auth_token";
            public static readonly string TransportKey = "account_transport_key";
            public static readonly string TransportNonces = "account_transport_nonces";
            public static readonly string NewDeviceKey = "account_new_device_key";
            public static readonly string PaymentInfo = "account_payment_info";
            public static readonly string ShowTrialEnded = "account_show_trial_ended";
            public static readonly string IsLoggedIn = "account_logged_in";
            public static readonly string IsSoftLogin = "account_soft_login";
        }
    }
}
