using Newtonsoft.Json;

namespace ObroRia.Models.Encryption
{
    /// <summary>The client's SRP evidence M1 and the session key K (hex).</summary>
    public class M1Result
    {
        [JsonConstructor]
        public M1Result(string m1, string k)
        {
            M1 = m1;
            K = k;
        }

        [JsonProperty("m1")] public string M1 { get; }

        [JsonProperty("k")] public string K { get; }
    }
}
