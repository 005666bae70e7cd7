using Newtonsoft.Json;

namespace ObroRia.Models.Encryption
{
    /// <summary>The plain text of a body opened with the transport key.</summary>
    public class DecryptedTransportMessage
    {
        [JsonConstructor]
        public DecryptedTransportMessage(string message)
        {
            Message = message;
        }

        [JsonProperty("message")] public string Message { get; }
    }
}
