/*
 * Shapes for a login exchange. LoginInitResponse carries the server values read at the start,
 * including both salts, a device id and work factors. LoginEvidence carries the single "m2"
 * string, and Session keeps the device id, transport key and auth token. Session has no JSON
 * attributes and get-only properties, so it is built in code rather than read from JSON.
 */
using Newtonsoft.Json;

namespace ObroRia.Models
{
    public class LoginInitResponse
    {
        [JsonProperty("B")] public string B { get; private set; }
        /// <summary>
        /// Uses the same "salt_srp" and "salt_slow_hash" keys as SrpVerifier.
        /// </summary>
        [JsonProperty("salt_srp")] public string SaltSrp { get; private set; }
        [JsonProperty("salt_slow_hash")] public string SaltSlowHash { get; private set; }
        [JsonProperty("device_id")] public string DeviceId { get; private set; }
        [JsonProperty("work_factors")] public WorkFactors WorkFactors { get; private set; }

        [JsonConstructor]
        public LoginInitResponse(string b, string saltSrp, string saltSlowHash, string deviceId, WorkFactors workFactors)
        {
            B = b;
            SaltSrp = saltSrp;
            SaltSlowHash = saltSlowHash;
            DeviceId = deviceId;
            WorkFactors = workFactors;
        }
    }

    public class LoginEvidence
    {
        [JsonProperty("m2")] public string M2 { get; private set; }

        [JsonConstructor]
        public LoginEvidence(string m2)
        {
            M2 = m2;
        }
    }

    public class Session
    {
        public string DeviceId { get; }
        public string TransportKey { get; }
        public string AuthToken { get; }

        public Session(string deviceId, string transportKey, string authToken)
        {
            DeviceId = deviceId;
            TransportKey = transportKey;
            AuthToken = authToken;
        }
    }
}
