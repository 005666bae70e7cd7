/*
 * Holds the values stored for an account's login check: the email, the two salts, the verifier
 * string and the work factors. The salts use the same JSON keys that LoginInitResponse reads, and
 * all values are set once through the JSON constructor.
 */
using Newtonsoft.Json;

namespace ObroRia.Models
{
    public class SrpVerifier
    {
        [JsonProperty("email")] public string Email { get; private set; }
        [JsonProperty("salt_slow_hash")] public string SaltSlowHash { get; private set; }
        [JsonProperty("salt_srp")] public string SaltSrp { get; private set; }
        [JsonProperty("verifier")] public string Verifier { get; private set; }
        [JsonProperty("work_factors")] public WorkFactors WorkFactors { get; private set; }

        [JsonConstructor]
        public SrpVerifier(string email, string saltSlowHash, string saltSrp, string verifier, WorkFactors workFactors)
        {
            Email = email;
            SaltSlowHash = saltSlowHash;
            SaltSrp = saltSrp;
            Verifier = verifier;
            WorkFactors = workFactors;
        }
    }
}
