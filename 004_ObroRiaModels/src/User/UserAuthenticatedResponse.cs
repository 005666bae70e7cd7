using Newtonsoft.Json;

namespace ObroRia.Models.User
{
    /// <summary>The server's answer to an auth-token check: whose session the token is.</summary>
    public class UserAuthenticatedResponse
    {
        [JsonConstructor]
        public UserAuthenticatedResponse(string email)
        {
            Email = email;
        }

        [JsonProperty("email")] public string Email { get; }
    }
}
