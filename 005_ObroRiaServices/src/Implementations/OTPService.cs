/*
 * Produces a one-time password by asking the encryption service for a JSON result and returning
 * that result's password property.
 */
using ObroRia.Services.Interfaces;
using Newtonsoft.Json.Linq;

namespace ObroRia.Services.Implementations
{
    internal class OTPService: IOTPService
    {
        private IEncryptionService EncryptionService { get; set; }

        public OTPService(IEncryptionService encryptionService)
        {
            EncryptionService = encryptionService;
        }

        public string GenerateOTP(string value)
        {
            var result = EncryptionService.GenerateOTP(value);

            // A null or empty result gives an empty string instead of a JSON parse error.
            if (string.IsNullOrEmpty(result))
            {
                return "";
            }
            
            // If the JSON has no password property, GetValue returns null and the cast yields
            // null.
            return (string)JObject.Parse(result).GetValue("password");
        }
    }
}
