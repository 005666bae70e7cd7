/*
 * Immutable JSON model that pairs a generated password with its strength, written and read under
 * snake_case keys through Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace ObroRia.Models.Passwords
{
    public class GeneratedPassword
    {
        [JsonProperty("password")]
        public string Password { get; }

        [JsonProperty("strength")]
        public int Strength { get; }

        [JsonConstructor]
        public GeneratedPassword(string password, int strength)
        {
            Password = password;
            // Strength is capped at 100 but has no lower bound, so 150 becomes 100 while -5 stays
            // -5.
            Strength = strength > 100 ? 100 : strength;
        }
    }
}
