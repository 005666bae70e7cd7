/*
 * Holds a login's decrypted password and one-time-password value, keyed in JSON by the names in
 * LoginItemContent, with notes kept in the base class.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObroRia.Models.VaultItems.LoginItem
{
    public class DecryptedLoginItemContent : DecryptedVaultItemContent
    {
        [JsonProperty(LoginItemContent.PasswordField)]
        public string Password { get; }

        [JsonProperty(LoginItemContent.OTPField)]
        public string OTP { get; }

        [JsonConstructor]
        public DecryptedLoginItemContent(string password, string otp, string notes) : base(notes)
        {
            Password = password;
            OTP = otp;
        }

        /// <summary>
        /// Copy with replacements: null arguments keep c's values, so a field cannot be cleared
        /// this way. c's extra JSON fields are added to the copy so they survive a rewrite.
        /// </summary>
        public DecryptedLoginItemContent(DecryptedLoginItemContent c, string password = null, string otp = null, string notes = null)
            : this(password ?? c.Password, otp ?? c.OTP, notes ?? c.Notes)
        {
            foreach (KeyValuePair<string, JToken> variable in c.UnrecognizedFields)
            {
                UnrecognizedFields.Add(variable.Key, variable.Value);
            }
        }
    }
}
