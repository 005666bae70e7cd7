using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ObroRia.Common;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Tests.App;
using Xunit;

namespace ObroRia.Tests
{
    // The native crypto library's jobs, through the services as the app joins them.
    public class CryptoJobTests
    {
        private static DisposableString Password(string text) => new DisposableString(Encoding.UTF8.GetBytes(text));

        // A new key ring opens with its master password only, and an item's
        // content comes back from its cipher only with its own key.
        [Fact]
        public void KeyRingOpensWithTheMasterPasswordAndItemContentDecryptsBack()
        {
            using var device = new Device();
            var encryption = device.Services.EncryptionService;
            var newDeviceKey = encryption.GenerateNewDeviceKey().Value;
            var keyRing = encryption.GenerateKeys(Password("correct horse 1"), newDeviceKey).Value;

            Assert.False(encryption.VerifyPassphrase(keyRing, Password("correct horse 2"), newDeviceKey).IsSuccess);
            Assert.False(encryption.InitEncryption(keyRing, Password("correct horse 2"), newDeviceKey).IsSuccess);
            Assert.True(encryption.VerifyPassphrase(keyRing, Password("correct horse 1"), newDeviceKey).IsSuccess);
            Assert.True(encryption.InitEncryption(keyRing, Password("correct horse 1"), newDeviceKey).IsSuccess);

            var vaultItems = device.Services.VaultItemService;
            var keyGenerator = Guid.NewGuid().ToString();
            var content = (LoginItemContent)vaultItems.EncryptContent(new DecryptedLoginItemContent("s3cr3t-pw", "otpauth://totp/x?secret=JBSWY3DP", "note"), keyGenerator);
            var login = new LoginItem("uuid", "vault", "item", null, keyGenerator, new LoginItemMetadata("https://example.com", username: "alice"), content);

            var decrypted = vaultItems.DecryptLoginItem(login);
            Assert.Equal(("s3cr3t-pw", "otpauth://totp/x?secret=JBSWY3DP", "note"), (decrypted.Password, decrypted.OTP, decrypted.Notes));
            Assert.Null(vaultItems.DecryptLoginItem(new LoginItem("uuid", "vault", "item", null, Guid.NewGuid().ToString(), login.LoginMetadata, content)));
        }

        // Generated passwords and passphrases have what their settings ask for.
        [Fact]
        public void GeneratedPasswordsAndPassphrasesMeetTheirSettings()
        {
            using var device = new Device();
            var passwords = device.Services.PasswordService;

            var password = passwords.GeneratePassword(24, 3, 4, 2).Password;
            Assert.Equal(24, password.Length);
            Assert.Equal((3, 4, 2), (password.Count(char.IsDigit), password.Count(char.IsUpper), password.Count(c => !char.IsLetterOrDigit(c))));

            var words = passwords.GeneratePassphrase(5, "_").Password.Split('_');
            Assert.Equal(5, words.Length);
            Assert.All(words, word => Assert.Matches("^[a-z]+$", word));
        }

        // The one-time password of an otpauth URL or a bare secret is RFC 6238's code now.
        [Fact]
        public void OneTimePasswordIsTheRfc6238CodeOfTheCurrentStep()
        {
            using var device = new Device();
            var otp = device.Services.OTPService;
            const string secret = "JBSWY3DPEHPK3PXP"; // "Hello!\xDE\xAD\xBE\xEF" in base32

            foreach (var value in new[] { $"otpauth://totp/Example:alice?secret={secret}&issuer=Example", secret })
            {
                string code, expected;
                long step;
                do
                {
                    // A step that ends between the two readings is read again.
                    step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
                    code = otp.GenerateOTP(value);
                    expected = Totp(new byte[] { 0x48, 0x65, 0x6c, 0x6c, 0x6f, 0x21, 0xde, 0xad, 0xbe, 0xef }, step);
                }
                while (step != DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);

                Assert.Equal(expected, code);
            }
        }

        private static string Totp(byte[] key, long step)
        {
            var counter = BitConverter.GetBytes(step);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(counter);
            }

            var hash = new HMACSHA1(key).ComputeHash(counter);
            var offset = hash[hash.Length - 1] & 0x0f;
            var binary = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return (binary % 1000000).ToString("D6");
        }
    }
}
