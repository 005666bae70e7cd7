using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObroRia.Models;
using ObroRia.Services.Exceptions;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.HttpMessageHandlers
{
    /// <summary>
    /// Adds the session's auth token to every request and, once the session has a transport key,
    /// sends each request body as an encrypted transport message and decrypts answers that say
    /// they are encrypted. A body that can't be encrypted or decrypted throws
    /// TransportEncryptionException.
    /// </summary>
    public class EncryptingHttpMessageHandler : DelegatingHandler
    {
        private const string AuthTokenHeader = "obroria-cookie";
        private const string TransportEncryptionHeader = "obroria-tle";
        private const string JsonContentType = "application/json";

        private IEncryptionInternal EncryptionService { get; }
        private IAccountInfoInternal AccountInfoService { get; }
        private IVaultService VaultService { get; }

        // During login the token and key are announced before the key ring exists, so they are
        // kept from the change events; the stored copies are encrypted and can only be read while
        // the vault is unlocked.
        private string _authToken;
        private string _transportKey;

        public EncryptingHttpMessageHandler(HttpMessageHandler innerHandler, IEncryptionInternal encryptionService, IAccountInfoInternal accountInfoService, IVaultService vaultService)
            : base(innerHandler)
        {
            EncryptionService = encryptionService;
            AccountInfoService = accountInfoService;
            VaultService = vaultService;

            AccountInfoService.AuthTokenChanged += (sender, e) => _authToken = e.NewValue;
            AccountInfoService.TransportKeyChanged += (sender, e) => _transportKey = e.NewValue;
            VaultService.VaultLocked += (sender, e) =>
            {
                _authToken = null;
                _transportKey = null;
            };
        }

        private bool CanReadStoredSession => VaultService.GetVaultStatus() == VaultStatus.Unlocked;

        private string AuthToken => _authToken ?? (CanReadStoredSession ? _authToken = AccountInfoService.GetAuthToken() : null);

        private string TransportKey => _transportKey ?? (CanReadStoredSession ? _transportKey = AccountInfoService.GetTransportKey() : null);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authToken = AuthToken;
            if (!string.IsNullOrEmpty(authToken))
            {
                request.Headers.Remove(AuthTokenHeader);
                request.Headers.Add(AuthTokenHeader, authToken);
            }

            var transportKey = TransportKey;
            if (!string.IsNullOrEmpty(transportKey) && request.Content != null)
            {
                var body = await request.Content.ReadAsStringAsync();
                var encrypted = EncryptionService.EncryptTransportMessage(transportKey, body, MessageType.Body);
                if (!encrypted.IsSuccess)
                {
                    throw new TransportEncryptionException("The request body could not be encrypted: " + encrypted.Error);
                }

                request.Content.Dispose();
                request.Content = new StringContent(JsonConvert.SerializeObject(encrypted.Value), Encoding.UTF8, JsonContentType);
                request.Headers.Add(TransportEncryptionHeader, "1");
            }

            var response = await base.SendAsync(request, cancellationToken);

            if (response.Content != null
                && response.Headers.TryGetValues(TransportEncryptionHeader, out var values) && values.Contains("1"))
            {
                var key = transportKey ?? TransportKey;
                if (string.IsNullOrEmpty(key))
                {
                    throw new TransportEncryptionException("An encrypted response arrived without a transport key");
                }

                var body = await response.Content.ReadAsStringAsync();
                var decrypted = EncryptionService.DecryptTransportMessage(key, body, MessageType.Body);
                if (!decrypted.IsSuccess)
                {
                    throw new TransportEncryptionException("The response body could not be decrypted: " + decrypted.Error);
                }

                var mediaType = response.Content.Headers.ContentType?.MediaType ?? JsonContentType;
                response.Content.Dispose();
                response.Content = new StringContent(decrypted.Value.Message ?? "", Encoding.UTF8, mediaType);
            }

            return response;
        }
    }
}
