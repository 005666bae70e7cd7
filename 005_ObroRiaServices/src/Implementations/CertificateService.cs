using ObroRia.Common;
using ObroRia.Models.Encryption;
using ObroRia.Services.Interfaces;

using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;


namespace ObroRia.Services.Implementations
{
    /// <remarks>
    /// This implementation treats checking if a certificate is valid as if it was verifying an HMAC.
    /// We're not, but that's good enough for now until we come up with a better way of verifying
    /// the a browser certificate is valid without needing the server private key.
    /// </remarks>
    internal class CertificateService : ICertificateService
    {
        #region Properties/Fields
        private IPersistenceService PersistenceService { get; }
        private IEncryptionService EncryptionService { get; }
        private ILoggerService Logger { get; }

        /// <summary>
        /// A single SHA256 instance is shared across calls. HashAlgorithm instances are not
        /// thread-safe, so every use of it is serialized with a lock.
        /// </summary>
        private readonly SHA256 _sha256;

        internal static class PersistenceKey
        {
            public static readonly string ServerCertificate = "certificates_server";

            public static readonly string BrowserCertificates = "certificates_browser";
        }
        #endregion

        public CertificateService(IPersistenceService persistenceService, IEncryptionService encryptionService, ILoggerService loggerService)
        {
            PersistenceService = persistenceService;
            EncryptionService = encryptionService;
            Logger = loggerService;
            _sha256 = new SHA256Managed();
        }

        public ServerCertificate GetServerCertificate()
        {
            // Check if we already have a server certificate
            var certificateResult = PersistenceService.GetObject<ServerCertificate>(PersistenceKey.ServerCertificate);
            if (certificateResult.IsSuccess)
            {   
                // Once stored, the same certificate is returned on every call until
                // RegenerateServerCertificate replaces it.
                return certificateResult.Value;
            }
            
            // If not, generate a new one
            var generateResult = EncryptionService.GenerateServerCertificate(2048);
            if (!generateResult.IsSuccess)
            {
                return null;
            }

            // And persist the new certificate
            var persistResult = PersistenceService.Persist(PersistenceKey.ServerCertificate, generateResult.Value);
            // If persisting fails, null is returned even though a certificate was generated, so
            // callers never use a certificate that was not saved.
            var returnValue = persistResult.IsSuccess ? generateResult.Value : null;
            return returnValue;
        }

        public ServerCertificate RegenerateServerCertificate()
        {
            // Generate a new certificate regardless of any stored one
            var generateResult = EncryptionService.GenerateServerCertificate(2048);
            if (!generateResult.IsSuccess)
            {
                return null;
            }

            // And persist it in place of the old one
            var persistResult = PersistenceService.Persist(PersistenceKey.ServerCertificate, generateResult.Value);
            return persistResult.IsSuccess ? generateResult.Value : null;
        }

        public Result AddBrowserCertificate(BrowserCertificate certificate)
        {
            // Pull the stored certificates
            var certificatesResult = PersistenceService.GetObject<Dictionary<string, BrowserCertificate>>(PersistenceKey.BrowserCertificates);
            // This relies on Value being null when the load fails, so any read failure starts a
            // fresh dictionary and the next Persist overwrites what was stored.
            var certificates = certificatesResult.Value ?? new Dictionary<string, BrowserCertificate>();

            // If it already exists, return success
            var pemHash = Sha256String(certificate.PemCertificate);
            // Duplicates are detected by identical PEM text. A certificate that differs only in
            // whitespace or line endings is stored as a new entry.
            if (certificates.ContainsKey(pemHash))
            {
                return Result.Success();
            }

            // Update and persist
            certificates.Add(pemHash, certificate);
            return PersistenceService.Persist(PersistenceKey.BrowserCertificates, certificates);
        }

        public bool HasValidatedBrowserCertificate(BrowserCertificate certificate)
        {
            var certificatesResult = PersistenceService.GetObject<Dictionary<string, BrowserCertificate>>(PersistenceKey.BrowserCertificates);
            // A failed read counts as not validated.
            if (certificatesResult.IsSuccess &&
                    certificatesResult.Value.ContainsKey(Sha256String(certificate.PemCertificate)))
            {
                return true;
            }
            return false;
        }

        public List<BrowserCertificate> GetValidatedBrowserCertificates()
        {
            var certificatesResult = PersistenceService.GetObject<Dictionary<string, BrowserCertificate>>(PersistenceKey.BrowserCertificates);
            if (certificatesResult.IsSuccess)
            {
                return certificatesResult.Value.Values.ToList();
            }
            return new List<BrowserCertificate>();
        }

        public string CalculateVerificationToken(ServerCertificate serverCertificate, BrowserCertificate browserCertificate)
        {            
            // The token is the first 6 Base64 characters of SHA-256(server PEM + browser PEM), in
            // upper case. Upper-casing merges characters that differ only in case, so distinct
            // hashes can give the same token.
            var token = System.Convert.ToBase64String(Sha256($"{serverCertificate.PemCertificate}{browserCertificate.PemCertificate}")).Substring(0, 6).ToUpper();
            return token;
        }

        /// <summary>
        /// Hashes the server certificate, just so the browser can verify it needed the server certificate
        /// to calculate the trust token
        /// </summary>
        /// <param name="certificate">Server certificate to hash</param>
        /// <returns>Base64 representation of the SHA256 hash of the pem certificate</returns>
        public string HashServerCertificate(ServerCertificate certificate)
        {
            return System.Convert.ToBase64String(Sha256(certificate.PemCertificate));
        }

        private byte[] Sha256(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            lock (_sha256)
            {
                return _sha256.ComputeHash(bytes);
            }
        }

        private string Sha256String(string value)
        {
            var hash = Sha256(value);
            var builder = new StringBuilder(hash.Length);
            foreach (var chunk in hash)
            {
                // Each byte becomes two lowercase hex characters, so the key is always 64
                // characters long.
                builder.AppendFormat("{0:x2}", chunk);
            }
            return builder.ToString();
        }
    }
}
