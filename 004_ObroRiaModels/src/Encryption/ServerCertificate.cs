using Newtonsoft.Json;

namespace ObroRia.Models.Encryption
{
    /// <summary>The browser-extension server's RSA key and self-signed certificate, both PEM.</summary>
    public class ServerCertificate
    {
        [JsonConstructor]
        public ServerCertificate(string privateKey, string pemCertificate)
        {
            PrivateKey = privateKey;
            PemCertificate = pemCertificate;
        }

        [JsonProperty("private_key")] public string PrivateKey { get; }

        [JsonProperty("pem_certificate")] public string PemCertificate { get; }
    }
}
