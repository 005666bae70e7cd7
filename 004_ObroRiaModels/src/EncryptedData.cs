/*
 * Pairs a ciphertext string with its nonce. Because it is a struct, a property of this type is
 * never null; its default value has both strings null.
 */
using Newtonsoft.Json;

namespace ObroRia.Models
{
    public struct EncryptedData
    {
        [JsonProperty(PropertyName = "ciphertext")] public string Ciphertext { get; private set; }

        [JsonProperty(PropertyName = "nonce")] public string Nonce { get; private set; }

        [JsonConstructor]
        public EncryptedData(string ciphertext, string nonce)
        {
            Ciphertext = ciphertext;
            Nonce = nonce;
        }
    }
}
