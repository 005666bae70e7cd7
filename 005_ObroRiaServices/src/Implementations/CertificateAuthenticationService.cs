/*
 * Validates server certificates for outgoing HTTPS connections by installing a process-wide
 * callback on ServicePointManager. The callback first rejects any connection with an SSL policy
 * error, then works out the request URL from the sender. URLs that begin with a listed prefix are
 * accepted without further checks, and every other URL must present a public key whose pinning
 * hash matches one of the pinned values. Each rejection logs the certificate chain.
 */
using ObroRia.Common.Extensions;
using ObroRia.Services.Interfaces;

using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ObroRia.Services.Implementations
{
    public class CertificateAuthenticationService : ICertificateAuthenticationService
    {
        #region Properties/Fields
        private IAppConfiguration AppConfiguration { get; }
        private ILoggerService LoggerService { get; }

        /// <summary>
        /// Start with public keys, as they are easy to roll on the server.
        /// </summary>
        private readonly string[] PinnedPublicKeys = new string[2]
        {
            "YyKlrbMBaYz9z5JY/8ZhpoXhUJY9ZZUycEPcDoU7w2s=", // The hash associated with name.com
            "AoqlvZFWR5AIpe/sDL0AvjqxtHCydEHF0WdTRitLKCY="  // The hash associated with letsencrypt.org
        };

        /// <summary>
        /// Certificate pins are uneccessary for these domains
        /// </summary>
        private readonly string[] UrlWhitelist = new string[]
        {
            "https://assets.storage.example/",
            "https://storage.example/assets/",
            "https://publicsuffix.org/list/public_suffix_list.dat"
        };

        public CertificateAuthenticationService(IAppConfiguration appConfiguration, ILoggerService loggerService)
        {
            AppConfiguration = appConfiguration;
            LoggerService = loggerService;

            // The callback is static and global, so it replaces any earlier assignment and covers
            // every ServicePointManager-based request in the process, not just those made through
            // this class.
            ServicePointManager.ServerCertificateValidationCallback = ServerCertificateValidationCallback;
        }
        #endregion

        #region Certificate Validation
        private bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Policy errors are checked before the whitelist and pins, so neither a listed URL nor
            // a matching key can override a chain or name error.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                LoggerService.Log($"CertificateAuthenticationService: SSL Policy Error {Enum.GetName(typeof(SslPolicyErrors), sslPolicyErrors)}", LogLevel.Warn);
                LogCertificateChain(chain);
                return false;
            }
            var result = CheckCertificate(sender, certificate);
            if (!result)
            {
                LoggerService.Log($"CertificateAuthenticationService: Certificate validation failed", LogLevel.Warn);
                LogCertificateChain(chain);
            }
            return result;
        }

        private bool CheckCertificate(object sender, X509Certificate certificate)
        {
            string url = null;
            // Only an HttpWebRequest or a plain string sender yields a URL; any other sender
            // leaves url null and the connection is refused below.
            if (sender is HttpWebRequest webrequest)
            { 
                url = webrequest.Address.ToString();
            } else if (sender is string stringUrl)
            {
                url = stringUrl;
            }

            if (url == null)
            {
                LoggerService.Log($"CertificateAuthenticationService: Unknown sender {sender}", LogLevel.Warn);
                return false;
            }

            if (CheckUrlWhitelist(url))
            {   
                return true;
            }

            return ComparePublicKeyHashes(certificate);
        }

        private bool ComparePublicKeyHashes(X509Certificate certificate)
        {
            // A certificate with an empty public key string is refused before a hash is computed.
            if (string.IsNullOrEmpty(certificate.GetPublicKeyString()))
            {
                LoggerService.Log($"CertificateAuthenticationService: Couldn't get server public key");
                return false;
            }

            string serverPublicKeyHash = certificate.GetPublicKeyPinningHash();

            // The comparison is exact and case-sensitive, and only the certificate passed to the
            // callback is checked, not the rest of the chain; one match with either pinned value
            // is enough.
            if (!PinnedPublicKeys.Any(k => k.Equals(serverPublicKeyHash)))
            {
                LoggerService.Log($"CertificateAuthenticationService: SPKI hashes don't match");
                return false;
            }

            return true;
        }

        private bool CheckUrlWhitelist(string url)
        {
            return UrlWhitelist.Any(s => url.StartsWith(s));
        }

        #endregion

        #region Debug Helpers
        /// <summary>
        /// Called only on failure paths, so the logged SPKI hash of each chain element can be
        /// compared against PinnedPublicKeys when a pin has to be updated.
        /// </summary>
        private void LogCertificateChain(X509Chain chain)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Certificate Chain:");
            foreach (var chainElement in chain.ChainElements)
            {
                builder.AppendLine($"Subject: {chainElement.Certificate.Subject}");
                builder.AppendLine($"Issuer: {chainElement.Certificate.Issuer}");
                builder.AppendLine($"Serial Number: {chainElement.Certificate.SerialNumber}");
                builder.AppendLine($"Not Before: {chainElement.Certificate.NotBefore}");
                builder.AppendLine($"Not After: {chainElement.Certificate.NotAfter}");
                builder.AppendLine($"Thumbprint: {chainElement.Certificate.Thumbprint}");
                builder.AppendLine($"SPKI Hash: {chainElement.Certificate.GetPublicKeyPinningHash()}");
                builder.AppendLine();
            }

            LoggerService.Log(builder.ToString());
        }
        #endregion
    }
}
