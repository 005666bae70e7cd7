using Newtonsoft.Json;

namespace ObroRia.Models.Encryption
{
    /// <summary>A request or response body sealed with the transport key (base64 fields).</summary>
    public class EncryptedTransportMessage
    {
        [JsonConstructor]
        public EncryptedTransportMessage(string ciphertext, string nonce)
        {
            Ciphertext = ciphertext;
            Nonce = nonce;
        }

        [JsonProperty("ciphertext")] public string Ciphertext { get; }

        [JsonProperty("nonce")] public string Nonce { get; }
    }
}
