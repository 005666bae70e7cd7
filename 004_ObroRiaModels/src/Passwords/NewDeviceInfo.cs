/*
 * Immutable JSON model holding an email and a new device key; the JsonConstructor lets
 * Newtonsoft.Json fill the get-only properties on deserialization.
 */
using Newtonsoft.Json;

namespace ObroRia.Models.Passwords
{
    public class NewDeviceInfo
    {
        [JsonProperty("email")]
        public string Email { get; }

        [JsonProperty("new_device_key")]
        public string NewDeviceKey { get; }

        [JsonConstructor]
        public NewDeviceInfo(string email, string newDeviceKey)
        {
            Email = email;
            NewDeviceKey = newDeviceKey;
        }
    }
}
