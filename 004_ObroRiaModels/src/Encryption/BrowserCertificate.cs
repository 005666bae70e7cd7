using Newtonsoft.Json;

namespace ObroRia.Models.Encryption
{
    /// <summary>The client certificate (PEM) a browser extension connected with.</summary>
    public class BrowserCertificate
    {
        [JsonConstructor]
        public BrowserCertificate(string browserName, string pemCertificate)
        {
            BrowserName = browserName;
            PemCertificate = pemCertificate;
        }

        [JsonProperty("browser_name")] public string BrowserName { get; }

        [JsonProperty("pem_certificate")] public string PemCertificate { get; }
    }
}
