/*
 * Encrypted payload of a login. Its constants are the JSON keys for the decrypted password and
 * OTP.
 */
namespace ObroRia.Models.VaultItems.LoginItem
{
    public class LoginItemContent : VaultItemContent
    {
        public const string PasswordField = "password";
        public const string OTPField = "otp";

        public LoginItemContent(EncryptedData content)
            : base(content)
        {
        }
    }
}
