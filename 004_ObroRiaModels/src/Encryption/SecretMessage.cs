using Newtonsoft.Json;

namespace ObroRia.Models.Encryption
{
    /// <summary>
    /// A message sealed with a one-off key: the ciphertext goes to the server, the key stays in
    /// the link's fragment.
    /// </summary>
    public struct SecretMessage
    {
        [JsonConstructor]
        public SecretMessage(string key, EncryptedData encryptedData)
        {
            Key = key;
            EncryptedData = encryptedData;
        }

        [JsonProperty("key")] public string Key { get; }

        [JsonProperty("encrypted_data")] public EncryptedData EncryptedData { get; }
    }
}
