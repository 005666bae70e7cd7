using Newtonsoft.Json;

namespace ObroRia.Models.Encryption
{
    /// <summary>The transport encryption's nonce counters for headers and bodies.</summary>
    public class TransportNonces
    {
        [JsonConstructor]
        public TransportNonces(int header, int body)
        {
            Header = header;
            Body = body;
        }

        [JsonProperty("header")] public int Header { get; }

        [JsonProperty("body")] public int Body { get; }
    }
}
