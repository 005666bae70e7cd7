/*
 * Declares the cryptography surface: key ring setup and wiping, key generation and passphrase
 * changes, and string encryption keyed by a key generator. It also covers server certificates,
 * passphrase strength, device key and email checks, secret messages and OTP codes. Most calls
 * return a Result, so failures come back as values rather than exceptions, and the LogLevel enum
 * used by the logger lives here too.
 */
using System;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Encryption;
using ObroRia.Models.Passwords;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Members take the values 0 to 4 in declared order, so Fatal is 0 and Debug (3) sorts below
    /// Info (4).
    /// </summary>
    public enum LogLevel
    {
        Fatal,
        Error,
        Warn,
        Debug,
        Info,
    }

    public interface IEncryptionService
    {
        Result InitEncryption(KeyRing keyRing, DisposableString passphrase, string newDeviceKey);

        Result CheckInitialised();

        Result WipeKeyRing();

        /// <summary>
        /// When omitted, opsLimit and memLimit default to 1572864 and 16777216, and
        /// ChangePassphrase has the same defaults, so calls that leave them out use matching
        /// settings.
        /// </summary>
        Result<KeyRing> GenerateKeys(DisposableString passphrase, string newDeviceKey, int opsLimit = 1572864, int memLimit = 16777216);

        Result<KeyRing> ChangePassphrase(KeyRing keyRing, DisposableString passphrase, string newDeviceKey, DisposableString newPassphrase, string newNewDeviceKey, int opsLimit = 1572864, int memLimit = 16777216);

        Result VerifyPassphrase(KeyRing keyRing, DisposableString passphrase, string newDeviceKey);

        /// <summary>
        /// Two overloads take the plaintext either as a DisposableString or as a plain string.
        /// </summary>
        Result<EncryptedData> Encrypt(DisposableString data, string keyGenerator);

        Result<EncryptedData> Encrypt(string data, string keyGenerator);

        Result<string> DecryptString(EncryptedData encryptedData, string keyGenerator);

        Result ChangeKeyringTimeout(int timeout);

        void SetVaultLockCallback(Action callback);

        Result<ServerCertificate> GenerateServerCertificate(int size);

        Result<byte[]> ConvertCertificatePkcs12(ServerCertificate certificate);

        Result<PasswordStrength> GetPasswordStrength(DisposableString password);

        Result<string> GenerateNewDeviceKey();

        Result VerifyNewDeviceKey(string newDeviceKey);

        Result ValidateEmail(string email);

        Result<SecretMessage> EncryptSecretMessage(string message);

        Result<string> DecryptSecretMessage(SecretMessage message);

        string GenerateOTP(string value);
    }
}
