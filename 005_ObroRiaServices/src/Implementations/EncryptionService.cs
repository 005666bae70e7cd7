/*
 * Wraps a native password-manager library behind two service interfaces. Arguments are turned into
 * native calls, and native results are turned into Result values. Most methods make one native
 * call, convert its return with ToRBResultStruct and compare the code to 200. On success they
 * deserialise the JSON body with Newtonsoft.Json or return the body as is; otherwise they log the
 * code and body and return a failure. Secrets held in DisposableString are copied into unmanaged
 * buffers for the call, and those buffers are zeroed and freed in finally blocks whether the call
 * returns or throws. The constructor must finish loading and initialising the library before any
 * other method is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroRia.Common;
using ObroRia.Encryption;
using ObroRia.Models;
using ObroRia.Models.Encryption;
using ObroRia.Models.Passwords;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Services.Interfaces;
using System.Runtime.InteropServices;

namespace ObroRia.Services.Implementations
{
    internal class EncryptionService : IEncryptionInternal, IEncryptionService
    {
        /// <summary>
        /// Status code that marks a successful native call. Every method compares the returned code
        /// to it, and any other value counts as failure.
        /// </summary>
        private static int RBResultSuccess = 200;

        /// <summary>
        /// Holds the delegate handed to the native library so this instance keeps a reference to it
        /// after SetVaultLockCallback returns. Without a managed reference, the garbage collector
        /// could collect the delegate while native code still holds its pointer.
        /// </summary>
        private Pwmgr.VaultLockCallback _vaultLockCallback;
        private ILoggerService LoggerService { get; set; }
        /// <summary>
        /// Loads the native dependencies and then initialises the library, in that order. Every new
        /// instance repeats both calls.
        /// </summary>
        public EncryptionService(ILoggerService loggerService)
        {
            LoggerService = loggerService;

            Pwmgr.LoadDependencies();
            Pwmgr.initialise_library();
        }

        private void LogRBResult(RBResultStruct result, LogLevel level)
        {
            LoggerService.Log($"RBResult code:{result.code} body:{result.body}", level);
        }

        /// <summary>
        /// Like LogRBResult, but the body is a secure structure whose characters are copied into a
        /// new string for the log message.
        /// </summary>
        private void LogRBSecureResult(RBSecureResultStruct result, LogLevel level)
        {
            LoggerService.Log($"RBResult code:{result.code} body:{new string(result.body.GetChars())}", level);
        }

        #region Keys
        /// <summary>
        /// Serialises the keyring to JSON and passes it to the native init call with the passphrase
        /// and device key. Success returns an empty Result; any other code is logged and mapped to
        /// ErrorType.Encryption.
        /// </summary>
        public Result InitEncryption(KeyRing keyRing, DisposableString passphrase, string newDeviceKey)
        {
            string keyRingString = JsonConvert.SerializeObject(keyRing);

            // Copies the passphrase out of the DisposableString into unmanaged memory. The
            // returned length is what the finally block zeroes.
            int passLength = passphrase.CopyToUnmanagedMemory(out var passUnmanaged);

            try
            {
                var result = Pwmgr.init(keyRingString, passUnmanaged, newDeviceKey).ToRBResultStruct();

                if (result.code == RBResultSuccess)
                {
                    LoggerService.Log("Encryption initialized");

                    return Result.Success();
                }
                LogRBResult(result, LogLevel.Error);
                return Result.Failure(ErrorType.Encryption);
            }
            finally
            {
                // Zeroing comes before freeing so the passphrase bytes are not left in released
                // memory. This runs whether the native call returns or throws.
                DisposableString.ZeroUnmanagedMemory(passUnmanaged, passLength);
                Marshal.FreeHGlobal(passUnmanaged);
            }
        }

        public Result CheckInitialised()
        {
            // The code of check_initialised's return is read directly, without going through
            // ToRBResultStruct.
            var result = Pwmgr.check_initialised();

            if (result.code == RBResultSuccess)
                return Result.Success();

            // Any non-200 code, whatever its cause, is reported as NotInitialised rather than as
            // an encryption error.
            return Result.Failure(ErrorType.NotInitialised);
        }

        public Result WipeKeyRing()
        {
            var wipeSucceeded = Pwmgr.wipe_keyring();

            if (wipeSucceeded.code == RBResultSuccess)
                return Result.Success();

            // A failed wipe is also reported as NotInitialised. Nothing is logged.
            return Result.Failure(ErrorType.NotInitialised);
        }

        /// <summary>
        /// Derives a fresh keyring from the passphrase and device key. opsLimit and memLimit go
        /// straight to the native call, and the defaults apply when the caller omits them.
        /// </summary>
        public Result<KeyRing> GenerateKeys(DisposableString passphrase, string newDeviceKey, int opsLimit = 1572864, int memLimit = 16777216)
        {
            int passLength = passphrase.CopyToUnmanagedMemory(out var passUnmanaged);

            try
            {
                var result = Pwmgr.generate_keys(passUnmanaged, newDeviceKey, opsLimit, memLimit).ToRBResultStruct();

                if (result.code == RBResultSuccess)
                {
                    try
                    {
                        return Result<KeyRing>.Success(JsonConvert.DeserializeObject<KeyRing>(result.body));
                    }
                    catch (Exception e)
                    {
                        // A body that fails to deserialise is logged here and then falls through
                        // to the failure below. So a 200 code with bad JSON still yields
                        // ErrorType.Encryption, and the result is logged as well.
                        LoggerService.Log(e);
                    }
                }
                LogRBResult(result, LogLevel.Error);

                return Result<KeyRing>.Failure(ErrorType.Encryption);
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(passUnmanaged, passLength);
                Marshal.FreeHGlobal(passUnmanaged);
            }
        }
        #endregion

        #region Encryption
        /// <summary>
        /// Overload for secret plaintext. The data is copied to unmanaged memory and encrypted with
        /// keyGenerator. The JSON body becomes EncryptedData, and the buffer is wiped and freed
        /// afterwards.
        /// </summary>
        public Result<EncryptedData> Encrypt(DisposableString data, string keyGenerator)
        {
            var str = data.CopyToUnmanagedMemory(out IntPtr unmanagedData);
            try
            {
                var result = Pwmgr.encrypt_data(unmanagedData, keyGenerator).ToRBResultStruct();

                if (result.code == RBResultSuccess)
                {
                    try
                    {
                        return Result<EncryptedData>.Success(JsonConvert.DeserializeObject<EncryptedData>(result.body));
                    }
                    catch (Exception e)
                    {
                        LoggerService.Log(e);
                    }
                }
                LogRBResult(result, LogLevel.Error);

                return Result<EncryptedData>.Failure(ErrorType.Encryption);
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(unmanagedData, str);
                Marshal.FreeHGlobal(unmanagedData);
            }
        }

        /// <summary>
        /// Same flow as the DisposableString overload, but for data already held as a plain string,
        /// so there is no unmanaged buffer to wipe.
        /// </summary>
        public Result<EncryptedData> Encrypt(string data, string keyGenerator)
        {
            var result = Pwmgr.encrypt_data(data, keyGenerator).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                try
                {
                    return Result<EncryptedData>.Success(JsonConvert.DeserializeObject<EncryptedData>(result.body));
                }
                catch (Exception e)
                {
                    LoggerService.Log(e);
                }
            }
            LogRBResult(result, LogLevel.Error);

            return Result<EncryptedData>.Failure(ErrorType.Encryption);
        }

        public Result<string> DecryptString(EncryptedData encryptedData, string keyGenerator)
        {
            // The EncryptedData is serialised back to JSON for the native call, the same shape
            // that Encrypt deserialises.
            var result = Pwmgr.decrypt_data(JsonConvert.SerializeObject(encryptedData), keyGenerator).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                // The body is a JSON object whose "message" entry is base64, decoded to bytes and
                // then read as UTF-8. A non-JSON body, a missing key or bad base64 throws out of
                // this method, since nothing here catches it.
                var message = Convert.FromBase64String(JsonConvert.DeserializeObject<Dictionary<string, string>>(result.body)[@"message"]);

                return Result<string>.Success(Encoding.UTF8.GetString(message, 0, message.Count()));
            }

            LogRBResult(result, LogLevel.Error);

            return Result<string>.Failure(ErrorType.Encryption);
        }

        /// <summary>
        /// Encrypts a message without a caller-supplied key. The deserialised SecretMessage carries
        /// both the key and the encrypted data that DecryptSecretMessage needs.
        /// </summary>
        public Result<SecretMessage> EncryptSecretMessage(string message)
        {
            var result = Pwmgr.encrypt_secret_message(message).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                try
                {
                    return JsonConvert.DeserializeObject<SecretMessage>(result.body).WrapResult();
                }
                catch (Exception e)
                {
                    LoggerService.Log(e);
                    return Result<SecretMessage>.Failure(ErrorType.Encryption);
                }
            }
            LogRBResult(result, LogLevel.Error);

            // On a native failure the body is passed on in the Result. The catch above returns no
            // such detail.
            return Result<SecretMessage>.Failure(ErrorType.Encryption, result.body);
        }

        public Result<string> DecryptSecretMessage(SecretMessage message)
        {
            // The message's Key and its EncryptedData, serialised to JSON, are the two inputs.
            // Decoding follows the same base64-then-UTF-8 steps as DecryptString, but parse errors
            // are caught and turned into a failure.
            var result = Pwmgr.decrypt_secret_message(message.Key, JsonConvert.SerializeObject(message.EncryptedData)).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                try
                {
                    var decryptedMessage = Convert.FromBase64String(JsonConvert.DeserializeObject<Dictionary<string, string>>(result.body)[@"message"]);

                    return Encoding.UTF8.GetString(decryptedMessage, 0, decryptedMessage.Count()).WrapResult();
                }
                catch (Exception e)
                {
                    LoggerService.Log(e);
                    return Result<string>.Failure(ErrorType.Encryption);
                }
            }
            LogRBResult(result, LogLevel.Error);

            return Result<string>.Failure(ErrorType.Encryption, result.body);
        }

        public Result ChangeKeyringTimeout(int timeout)
        {
            // The timeout value is forwarded unchanged. Only the code is checked.
            var result = Pwmgr.change_keyring_timeout(timeout).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return Result.Success();
            }
            LogRBResult(result, LogLevel.Error);

            return Result.Failure(ErrorType.Encryption);
        }

        #endregion

        #region Zero Knowledge

        /// <summary>
        /// Computes the SRP verifier for a username from the passphrase, device key and the given
        /// work factors. The body deserialises into SrpVerifier.
        /// </summary>
        public Result<SrpVerifier> CalculateSrpVerifier(string username, DisposableString passphrase, string newDeviceKey, int opslimit, int memlimit)
        {
            int passLength = passphrase.CopyToUnmanagedMemory(out var passUnmanaged);

            try
            {
                var result = Pwmgr.srp_calculate_verifier(
                                                username,
                                                passUnmanaged,
                                                newDeviceKey,
                                                opslimit,
                                                memlimit).ToRBResultStruct();

                if (result.code == RBResultSuccess)
                {
                    // A deserialisation exception here is not caught and reaches the caller,
                    // unlike in GenerateKeys.
                    return Result<SrpVerifier>.Success(JsonConvert.DeserializeObject<SrpVerifier>(result.body));
                }
                LogRBResult(result, LogLevel.Error);

                return Result<SrpVerifier>.Failure(ErrorType.Encryption);
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(passUnmanaged, passLength);
                Marshal.FreeHGlobal(passUnmanaged);
            }
        }

        public Result<string> CalculateSrpA()
        {
            // Takes no arguments and returns the body string as is, without JSON parsing.
            var result = Pwmgr.srp_calculate_A().ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return Result<string>.Success(result.body);
            }
            LogRBResult(result, LogLevel.Error);

            return Result<string>.Failure(ErrorType.Encryption);
        }

        /// <summary>
        /// Unpacks both salts, B and the two work factors from the login-init response and forwards
        /// them to the full overload. initResponse and its WorkFactors must be non-null, or this
        /// throws NullReferenceException.
        /// </summary>
        public Result<M1Result> CalculateM1(
            string email,
            DisposableString passphrase,
            string newDeviceKey,
            LoginInitResponse initResponse)
        {
            return CalculateM1(email,
                               passphrase,
                               newDeviceKey,
                               initResponse.SaltSrp,
                               initResponse.SaltSlowHash,
                               initResponse.B,
                               initResponse.WorkFactors.OpsLimit,
                               initResponse.WorkFactors.MemLimit);
        }

        /// <summary>
        /// Computes M1 from the email, passphrase, device key, the two salts and B. The passphrase
        /// travels through an unmanaged buffer that is wiped afterwards.
        /// </summary>
        public Result<M1Result> CalculateM1(
            string email,
            DisposableString passphrase,
            string newDeviceKey,
            string saltSrp,
            string saltSlowHash,
            string b,
            int opsLimit,
            int memLimit)
        {
            int passLength = passphrase.CopyToUnmanagedMemory(out var passUnmanaged);

            try
            {
                var result = Pwmgr.srp_calculate_m1(
                                                email,
                                                passUnmanaged,
                                                newDeviceKey,
                                                saltSrp,
                                                saltSlowHash,
                                                b,
                                                opsLimit,
                                                memLimit).ToRBResultStruct();

                if (result.code == RBResultSuccess)
                {
                    return Result<M1Result>.Success(JsonConvert.DeserializeObject<M1Result>(result.body));
                }
                LogRBResult(result, LogLevel.Error);

                return Result<M1Result>.Failure(ErrorType.Encryption);
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(passUnmanaged, passLength);
                Marshal.FreeHGlobal(passUnmanaged);
            }
        }

        public Result VerifyM2(string m2)
        {
            // Passes m2 to the native check; only code 200 counts as verified.
            var result = Pwmgr.srp_verifiy_m2(m2).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return Result.Success();
            }
            LogRBResult(result, LogLevel.Error);

            return Result.Failure(ErrorType.Encryption);
        }

        /// <summary>
        /// Forwards size to native RSA key generation. The body deserialises into
        /// ServerCertificate, whose PrivateKey and PemCertificate are what ConvertCertificatePkcs12
        /// takes.
        /// </summary>
        public Result<ServerCertificate> GenerateServerCertificate(int size)
        {
            var result = Pwmgr.generate_rsa_keys(size).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return Result<ServerCertificate>.Success(JsonConvert.DeserializeObject<ServerCertificate>(result.body));
            }
            LogRBResult(result, LogLevel.Error);

            return Result<ServerCertificate>.Failure(ErrorType.Encryption);
        }

        #endregion

        #region Key Ring
        /// <summary>
        /// Re-derives the keyring under a new passphrase and device key. The old and new
        /// passphrases each get their own unmanaged buffer, the keyring is sent as JSON, and the
        /// returned body is the new keyring.
        /// </summary>
        public Result<KeyRing> ChangePassphrase(KeyRing keyRing,
                                                DisposableString passphrase,
                                                string newDeviceKey,
                                                DisposableString newPassphrase,
                                                string newNewDeviceKey,
                                                int opsLimit = 1572864,
                                                int memLimit = 16777216)
        {
            int passLength = passphrase.CopyToUnmanagedMemory(out var passUnmanaged);

            int newPassLength = newPassphrase.CopyToUnmanagedMemory(out var newPassUnmanaged);

            try
            {
                var result = Pwmgr.change_passphrase(
                                                JsonConvert.SerializeObject(keyRing),
                                                passUnmanaged,
                                                newDeviceKey,
                                                newPassUnmanaged,
                                                newNewDeviceKey,
                                                opsLimit,
                                                memLimit).ToRBResultStruct();

                if (result.code == RBResultSuccess)
                {
                    return Result<KeyRing>.Success(JsonConvert.DeserializeObject<KeyRing>(result.body));
                }
                LogRBResult(result, LogLevel.Error);
                return Result<KeyRing>.Failure(ErrorType.Encryption);
            }
            finally
            {
                // Both buffers are zeroed, each with its own recorded length, before either is
                // freed.
                DisposableString.ZeroUnmanagedMemory(passUnmanaged, passLength);
                DisposableString.ZeroUnmanagedMemory(newPassUnmanaged, newPassLength);
                Marshal.FreeHGlobal(passUnmanaged);
                Marshal.FreeHGlobal(newPassUnmanaged);
            }
        }

        /// <summary>
        /// Checks a passphrase and device key against the given keyring. Only the code matters, and
        /// the body is logged on failure.
        /// </summary>
        public Result VerifyPassphrase(KeyRing keyRing, DisposableString passphrase, string newDeviceKey)
        {
            int passLength = passphrase.CopyToUnmanagedMemory(out var passUnmanaged);

            try
            {
                var result = Pwmgr.verify_passphrase(
                                                JsonConvert.SerializeObject(keyRing),
                                                passUnmanaged,
                                                newDeviceKey).ToRBResultStruct();

                if (result.code == RBResultSuccess)
                {
                    return Result.Success();
                }

                LogRBResult(result, LogLevel.Error);
                return Result.Failure(ErrorType.Encryption);
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(passUnmanaged, passLength);
                Marshal.FreeHGlobal(passUnmanaged);
            }
        }

        public void SetVaultLockCallback(Action callback)
        {
            // Wraps the Action in the native delegate type, or uses null to clear it. The field is
            // assigned before the native update, so the delegate is already referenced when native
            // code receives it.
            _vaultLockCallback = callback != null ? new Pwmgr.VaultLockCallback(callback.Invoke) : null;
            Pwmgr.update_vault_lock_callback(_vaultLockCallback);
        }
        #endregion

        #region PasswordStrength
        /// <summary>
        /// Scores a password without turning it into a managed string. The body deserialises into
        /// PasswordStrength.
        /// </summary>
        public Result<PasswordStrength> GetPasswordStrength(DisposableString password)
        {
            int passwordLength = password.CopyToUnmanagedMemory(out var passwordUnmanaged);

            try
            {
                var result = Pwmgr.get_password_strength(passwordUnmanaged).ToRBResultStruct();

                if (result.code == RBResultSuccess)
                {
                    return Result<PasswordStrength>.Success(JsonConvert.DeserializeObject<PasswordStrength>(result.body));
                }
                LogRBResult(result, LogLevel.Error);

                return Result<PasswordStrength>.Failure(ErrorType.Encryption);
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(passwordUnmanaged, passwordLength);
                Marshal.FreeHGlobal(passwordUnmanaged);
            }
        }

        #endregion

        #region Transport

        public Result InitTransportNonces(TransportNonces nonces = null)
        {
            // A null argument is sent as an empty string instead of serialised JSON.
            var result = Pwmgr.initialise_transport_nonces(nonces == null ? "" : JsonConvert.SerializeObject(nonces)).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return Result.Success();
            }
            LogRBResult(result, LogLevel.Error);

            // Failures carry ErrorSubType.Input and the native body, as the transport encrypt and
            // decrypt methods below also do.
            return Result.Failure(ErrorType.Encryption, ErrorSubType.Input, result.body);
        }

        /// <summary>
        /// Maps each message type to the label passed to the native transport calls. Only Header
        /// and Body are present, so any other MessageType makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Interfaces.Internal.MessageType, string> MessageLabels = new Dictionary<Interfaces.Internal.MessageType, string>
        {
            { Interfaces.Internal.MessageType.Header, "header" },
            { Interfaces.Internal.MessageType.Body, "body" }
        };

        /// <summary>
        /// Encrypts message under transportKey with the label for type, "header" or "body". A
        /// successful body deserialises into EncryptedTransportMessage.
        /// </summary>
        public Result<EncryptedTransportMessage> EncryptTransportMessage(string transportKey, string message, Interfaces.Internal.MessageType type)
        {
            RBResultStruct result = Pwmgr.encrypt_transport_message(
                transportKey,
                message,
                MessageLabels[type]
            ).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return JsonConvert.DeserializeObject<EncryptedTransportMessage>(result.body).WrapResult();
            }

            LogRBResult(result, LogLevel.Error);

            return Result<EncryptedTransportMessage>.Failure(ErrorType.Encryption, ErrorSubType.Input, result.body);
        }

        /// <summary>
        /// Serialises the EncryptedData to JSON and makes the same native call as the string
        /// overload below.
        /// </summary>
        public Result<DecryptedTransportMessage> DecryptTransportMessage(string transportKey, EncryptedData message, Interfaces.Internal.MessageType type)
        {
            RBResultStruct result = Pwmgr.decrypt_transport_message(
                transportKey,
                JsonConvert.SerializeObject(message),
                MessageLabels[type]
            ).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return JsonConvert.DeserializeObject<DecryptedTransportMessage>(result.body).WrapResult();
            }

            LogRBResult(result, LogLevel.Error);

            return Result<DecryptedTransportMessage>.Failure(ErrorType.Encryption, ErrorSubType.Input, result.body);
        }

        /// <summary>
        /// Same as the overload above, for an encrypted message that is already a JSON string.
        /// </summary>
        public Result<DecryptedTransportMessage> DecryptTransportMessage(string transportKey, string message, Interfaces.Internal.MessageType type)
        {
            RBResultStruct result = Pwmgr.decrypt_transport_message(
                transportKey,
                message,
                MessageLabels[type]
            ).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return JsonConvert.DeserializeObject<DecryptedTransportMessage>(result.body).WrapResult();
            }

            LogRBResult(result, LogLevel.Error);

            return Result<DecryptedTransportMessage>.Failure(ErrorType.Encryption, ErrorSubType.Input, result.body);
        }
        #endregion

        #region SecondaryPassword

        /// <summary>
        /// Returns the new key as the body string, with no JSON parsing.
        /// </summary>
        public Result<string> GenerateNewDeviceKey()
        {
            RBResultStruct result = Pwmgr.generate_secondary_password().ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return Result<string>.Success(result.body);
            }
            LogRBResult(result, LogLevel.Error);

            return Result<string>.Failure(ErrorType.Encryption);
        }

        public Result VerifyNewDeviceKey(string newDeviceKey)
        {
            // Forwards the key to the native check; only code 200 counts as valid.
            var result = Pwmgr.verify_secondary_password(newDeviceKey).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                return Result.Success();
            }
            LogRBResult(result, LogLevel.Error);

            return Result.Failure(ErrorType.Encryption);
        }
        #endregion

        #region Certificate Converter 
        public Result<byte[]> ConvertCertificatePkcs12(ServerCertificate certificate)
        {
            // Passes the PEM private key and certificate. On success the body is JSON whose
            // "public_cert" field holds base64 PKCS#12 bytes.
            var result = Pwmgr.convert_pem_pkcs12(certificate.PrivateKey, certificate.PemCertificate).ToRBResultStruct();

            if (result.code == RBResultSuccess)
            {
                try
                {
                    // Only FormatException from bad base64 is caught here. A null or empty value
                    // skips the return and falls through to the logged failure below.
                    var pkcs12 = JObject.Parse(result.body)[@"public_cert"].Value<string>();

                    if (!string.IsNullOrEmpty(pkcs12))
                    {
                        return Convert.FromBase64String(pkcs12).WrapResult();
                    }
                }
                catch (FormatException e)
                {
                    LoggerService.Log(e);
                }
            }

            LogRBResult(result, LogLevel.Error);

            return Result<byte[]>.Failure(ErrorType.Encryption);
        }
        #endregion

        /// <summary>
        /// Any non-200 code maps to InvalidEmail, and nothing is logged.
        /// </summary>
        public Result ValidateEmail(string email)
        {
            var result = Pwmgr.validate_email(email).ToRBResultStruct();

            if (result.code != RBResultSuccess)
            {
                return Result.Failure(ErrorType.InvalidEmail);
            }
            else
            {
                return Result.Success();
            }
        }

        /// <summary>
        /// Returns the OTP text or null rather than a Result. Null or empty input returns null
        /// without calling the library.
        /// </summary>
        public string GenerateOTP(string value)
        {
            if (string.IsNullOrEmpty(value)) {
                return null;
            }

            var result = Pwmgr.generate_otp(value).ToRBResultStruct();

            // If generate_otp fails, the same value is retried with generate_otp_from_secret, and
            // only the second result decides the outcome. For example, a first code other than 200
            // followed by 200 returns the second body; two failures return null.
            if (result.code != RBResultSuccess)
            {
                result = Pwmgr.generate_otp_from_secret(value).ToRBResultStruct();
            }
            return result.code == RBResultSuccess ? result.body : null;
        }
    }
}
