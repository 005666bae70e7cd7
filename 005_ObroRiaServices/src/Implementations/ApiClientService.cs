/*
 * Wraps every call the client makes to its backend API, plus two fetches of the public suffix
 * list, and turns each outcome into a Result value instead of an exception. Each call follows the
 * same path: it builds a JSON body or query string and sends it through one shared HttpClient,
 * which carries default headers for version, device name and JSON Accept. A success status leads
 * to deserialising the body or reading a response header. Any other status goes through
 * HandleErrorResponseAsync and ErrorFromResponseCode. Transport, encryption and cancellation
 * exceptions are caught by ShouldHandleException and mapped by HandleException. The class shares
 * vault state with the vault service: it reads the lock status, locks the vault on some 401
 * responses, and clears its cached device id whenever the vault locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Achievements;
using ObroRia.Models.Encryption;
using ObroRia.Models.Hivemind.Events;
using ObroRia.Models.HostResolver;
using ObroRia.Models.Network;
using ObroRia.Models.User;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Exceptions;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Holds one HttpClient for its whole lifetime, so default headers and the base address set in
    /// the constructor apply to every request sent through it. Exceptions outside the three handled
    /// kinds, such as JSON parse failures, are not caught and reach the caller.
    /// </summary>
    internal class ApiClientService : IApiClientService
    {
        /// <summary>
        /// The staging or production root is chosen by AppConfiguration.IsProd on each read of
        /// ApiRoot or SiteRoot, unless the environment variable overrides it.
        /// </summary>
        private static string StagingApi => "https://staging-api.passvault.example";
        private static string ProdApi => "https://api.passvault.example";

        private static string StagingSite => "https://staging.passvault.example";
        private static string ProdSite => "https://www.passvault.example";
        private static string JsonContentType => "application/json";
        /// <summary>
        /// Custom header names: the request-id header goes out with a posted vault item and must
        /// come back on the response, and the set-cookie header carries the auth token returned by
        /// login and credential calls.
        /// </summary>
        private static string ObroRiaRequestIdHeader => "obroria-request-id";
        private static string ObroRiaClientVersionHeader => "obroria-client-version";
        private static string ObroRiaSetCookieHeader => "set-obroria-cookie";
        private static string ObroRiaDeviceNameHeader => "obroria-device-name";
        /// <summary>
        /// Sent as a request header on the login evidence, login-changed and login-token calls, but
        /// used as a JSON body key in LoginInitAsync.
        /// </summary>
        private static string ObroRiaDeviceIdHeader => "obroria-device-id";
        private static string OsVersionHeader => "os-version";

        /// <summary>
        /// Prefix for log lines written by HandleErrorResponseAsync, so a warning reads like
        /// "ApiClientService: LogoutAsync error 500 ...".
        /// </summary>
        private static readonly string CLASS_NAME = typeof(ApiClientService).Name;

        // OBRORIA_API_ROOT (a test setting) points both roots at another server, e.g. one on this machine.
        public string ApiRoot => Environment.GetEnvironmentVariable("OBRORIA_API_ROOT") ?? (!AppConfiguration.IsProd ? StagingApi : ProdApi);
        private string SiteRoot => Environment.GetEnvironmentVariable("OBRORIA_API_ROOT") ?? (!AppConfiguration.IsProd ? StagingSite : ProdSite);

        /// <summary>
        /// Built from SiteRoot rather than ApiRoot, so with the environment override set it points
        /// at the same host as the API.
        /// </summary>
        public string AccountPageUrl => SiteRoot + "/account";

        /// <summary>
        /// Character limits for the feedback body: the larger applies to the full feedback endpoint
        /// and the smaller to the limited one, as chosen in SubmitFeedbackAsync.
        /// </summary>
        public int FeedbackMaxLength => 512000;
        public int FeedbackLimitedMaxLength => 92160;

        private IAccountInfoService AccountInfoService { get; }
        private IVaultItemService VaultItemService { get; }
        private IVaultService VaultService { get; }
        private IAppConfiguration AppConfiguration { get; }
        private IDiagnosticService Diagnostics { get; }
        private ILoggerService LoggerService { get; }
        private HttpClient HttpClient { get; }
        /// <summary>
        /// Backing field for DeviceId, which is filled lazily on first read. If GetDeviceId returns
        /// null, nothing is cached and each later read asks the account service again.
        /// VaultService_VaultLocked resets it to null.
        /// </summary>
        private string _deviceId;
        private string DeviceId => _deviceId ?? (_deviceId = AccountInfoService.GetDeviceId());
        /// <summary>
        /// Computed once in the constructor and sent on every request as the client-version header.
        /// </summary>
        private string ClientVersionString { get; }

        /// <summary>
        /// Uses the default HttpClient handler by passing a null message handler to the other
        /// constructor.
        /// </summary>
        public ApiClientService(
            IAccountInfoService accountInfoService,
            IVaultItemService vaultItemService,
            IVaultService vaultService,
            IAppConfiguration appConfiguration,
            IDiagnosticService diagnostics,
            ILoggerService loggerService
        )
        : this(
            accountInfoService,
            vaultItemService,
            vaultService,
            appConfiguration,
            diagnostics,
            loggerService,
            null
        )
        {
        }

        /// <summary>
        /// Accepts a custom HttpMessageHandler, which lets a caller route all traffic of the shared
        /// client through its own handler, for example a stub that returns canned responses.
        /// </summary>
        public ApiClientService(
            IAccountInfoService accountInfoService,
            IVaultItemService vaultItemService,
            IVaultService vaultService,
            IAppConfiguration appConfiguration,
            IDiagnosticService diagnostics,
            ILoggerService loggerService,
            HttpMessageHandler messageHandler
        )
        {
            AccountInfoService = accountInfoService;
            VaultItemService = vaultItemService;
            VaultService = vaultService;
            AppConfiguration = appConfiguration;
            Diagnostics = diagnostics;
            LoggerService = loggerService;

            // Every member call except GetFileBytesAsync and the public suffix calls goes through
            // this one client.
            HttpClient = messageHandler != null ? new HttpClient(messageHandler) : new HttpClient();
            // BaseAddress is fixed here from ApiRoot, which lets relative paths such as
            // "/user/logout" resolve. Methods that pass ApiRoot + path read the environment
            // variable again at call time instead.
            HttpClient.BaseAddress = new Uri(ApiRoot);
            HttpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue(JsonContentType)
            );

            ClientVersionString = "w" + AppConfiguration.AppVersion.ToString(3) + " / " + AppConfiguration.OSVersionNumber;
            // Default headers are added to every request the shared client sends, including
            // unauthenticated ones such as login initialisation.
            HttpClient.DefaultRequestHeaders.Add(ObroRiaClientVersionHeader, ClientVersionString);
            HttpClient.DefaultRequestHeaders.Add(ObroRiaDeviceNameHeader, AppConfiguration.DeviceName);

            // Subscribes for the life of this object so the cached device id is dropped on every
            // lock.
            VaultService.VaultLocked += VaultService_VaultLocked;
        }

        /// <summary>
        /// Forces the next DeviceId read to call AccountInfoService.GetDeviceId again instead of
        /// reusing a value cached while the vault was unlocked.
        /// </summary>
        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
            _deviceId = null;
        }

        /// <summary>
        /// Shared failure path for non-success responses: logs the status and body as a warning,
        /// applies two special cases, then falls back to the status-code mapping. CallerMemberName
        /// puts the calling method's name into the log line without each caller passing it.
        /// </summary>
        private async Task<Error> HandleErrorResponseAsync(
            HttpResponseMessage m,
            [CallerMemberName] string functionName = ""
        )
        {
            // The body is read before any checks because both the log line and the nonce test
            // below need it.
            var content = await m.Content.ReadAsStringAsync();
            LoggerService.Log($"{CLASS_NAME}: {functionName} error {(int) m.StatusCode} {m.ReasonPhrase}:\n{content}",
                LogLevel.Warn);
            // A 400 whose body mentions "nonce" in any letter case is treated as a transport
            // encryption validation failure. It is reported as an unauthenticated diagnostic event
            // and returned with the raw body, instead of the plain BadRequest mapping.
            if (m.StatusCode == HttpStatusCode.BadRequest && content.ToLower().Contains("nonce"))
            {
                Diagnostics.TrackEventUnauthenticated(ClientEvent.TleFailed, content);
                return new Error(ErrorType.ApiClientError, ErrorSubType.TleValidationError, content);
            }

            // A 401 while the vault is unlocked locks it, so the app leaves the unlocked state
            // when the server rejects the session. A 401 while already locked only produces the
            // Unauthorized error below.
            if (m.StatusCode == HttpStatusCode.Unauthorized && VaultService.GetVaultStatus() == VaultStatus.Unlocked)
            {
                VaultService.LockVault();
            }

            // Reached for every status except the nonce case, including the 401 that just locked
            // the vault.
            return ErrorFromResponseCode(m.StatusCode);
        }

        /// <summary>
        /// Maps a status code to an error subtype. Any 5xx becomes InternalServerError, and codes
        /// with no case, such as 404 or even a 2xx passed in by a caller, become a bare
        /// ApiClientError with no subtype.
        /// </summary>
        internal Error ErrorFromResponseCode(HttpStatusCode code)
        {
            // Integer division groups a whole class of codes: 503 / 100 is 5, so 503 becomes
            // InternalServerError, while 499 / 100 is 4 and goes on to the switch.
            if ((int) code / 100 == 5)
            {
                return new Error(ErrorType.ApiClientError, ErrorSubType.InternalServerError);
            }

            switch (code)
            {
                case HttpStatusCode.BadRequest:
                    return new Error(ErrorType.ApiClientError, ErrorSubType.BadRequest);
                case HttpStatusCode.Conflict:
                    return new Error(ErrorType.ApiClientError, ErrorSubType.Conflict);
                case HttpStatusCode.Unauthorized:
                    return new Error(ErrorType.ApiClientError, ErrorSubType.Unauthorized);
                case HttpStatusCode.Forbidden:
                    return new Error(ErrorType.ApiClientError, ErrorSubType.Forbidden);
                // 429 is written as a cast number and maps to RateLimited.
                case (HttpStatusCode) 429:
                    return new Error(ErrorType.ApiClientError, ErrorSubType.RateLimited);
                default:
                    return new Error(ErrorType.ApiClientError);
            }
        }

        /// <summary>
        /// Used as the exception filter on every catch in this class, so only these three exception
        /// types become Result failures. Any other exception propagates to the caller unchanged,
        /// with its stack intact.
        /// </summary>
        private bool ShouldHandleException(Exception e)
        {
            return e is TransportEncryptionException || e is HttpRequestException || e is TaskCanceledException;
        }

        /// <summary>
        /// Dispatches on the runtime type to the matching overload below. Each case variable has
        /// the specific static type, so these calls bind to the typed overloads instead of
        /// recursing into this method.
        /// </summary>
        private Error HandleException(Exception e)
        {
            switch (e)
            {
                // The encryption overload's result depends on the vault state when the exception
                // is handled.
                case TransportEncryptionException transportEncryptionException:
                    return HandleException(transportEncryptionException);
                case HttpRequestException httpRequestException:
                    return HandleException(httpRequestException);
                case TaskCanceledException taskCanceledException:
                    return HandleException(taskCanceledException);
                default:
                    LoggerService.Log(e);
                    return new Error(ErrorType.ApiClientError, e.ToString());
            }
        }

        /// <summary>
        /// Chooses the error type by vault status: a locked vault yields CryptographicError, any
        /// other status yields ApiClientError after logging and tracking a diagnostic event. Both
        /// carry the subtype EncryptionFailure and the exception text.
        /// </summary>
        private Error HandleException(TransportEncryptionException e)
        {
            var ex = e.ToString();
            // While the vault is locked, e.g. during account setup or login, an encryption failure
            // is a cryptographic error. It is not logged or tracked, unlike the later case.
            if (VaultService.GetVaultStatus() == VaultStatus.Locked)
            {
                return new Error(ErrorType.CryptographicError, ErrorSubType.EncryptionFailure, ex);
            }

            // Also reported as an unauthenticated TleFailed event, the same event kind
            // HandleErrorResponseAsync sends for a nonce rejection.
            LoggerService.Log(e);
            Diagnostics.TrackEventUnauthenticated(ClientEvent.TleFailed, ex);
            return new Error(ErrorType.ApiClientError, ErrorSubType.EncryptionFailure, ex);
        }

        /// <summary>
        /// Logs every request failure. When the inner exception is a WebException, the subtype is
        /// NoInternetConnection; otherwise the full exception text is kept as the error detail.
        /// </summary>
        private Error HandleException(HttpRequestException e)
        {
            LoggerService.Log(e);
            if (e.InnerException != null && e.InnerException is WebException)
            {
                return new Error(ErrorType.ApiClientError, ErrorSubType.NoInternetConnection);
            }

            return new Error(ErrorType.ApiClientError, e.ToString());
        }

        /// <summary>
        /// HttpClient reports a timeout as a TaskCanceledException, so timeouts and explicit
        /// cancellations both end up with the TaskCanceled subtype.
        /// </summary>
        private Error HandleException(TaskCanceledException e)
        {
            LoggerService.Log(e);

            return new Error(ErrorType.ApiClientError, ErrorSubType.TaskCanceled, e.ToString());
        }

        /// <summary>
        /// Posts an arbitrary dictionary as JSON to the training endpoint. The host and form type
        /// are placed into the query string as given.
        /// </summary>
        public async Task<Result> AddExceptionAsync(string host, string formType, Dictionary<string, object> exception)
        {
            var body = new StringContent(JsonConvert.SerializeObject(exception), Encoding.UTF8, JsonContentType);

            try
            {
                // The path is relative and resolves against the BaseAddress set in the
                // constructor.
                using (var response = await HttpClient.PostAsync($"/training/add?url={host}&form_type={formType}",
                    body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return Result.Success();
                    }

                    return Result.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Sends the email, key ring and verifier parameters in one JSON object. Success carries no
        /// payload, so the caller only learns whether the server accepted the account.
        /// </summary>
        public async Task<Result> CreateAccountAsync(string email, KeyRing keyRing, SrpVerifier srpParameters)
        {
            var body = new Dictionary<string, object>()
            {
                {"email", email},
                {"keypair", keyRing},
                {"srp_parameters", srpParameters},
            };

            using (var request = new HttpRequestMessage())
            {
                request.Content =
                    new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, JsonContentType);
                request.Method = HttpMethod.Post;
                // Account creation is the only call here that sends the OS version header.
                request.Headers.Add(OsVersionHeader, AppConfiguration.OSVersionNumber);
                request.RequestUri = new Uri(ApiRoot + "/user/create");

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return Result.Success();
                        }

                        return Result.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Returns the parsed JSON object typed as object, so callers must cast it to a JObject to
        /// read fields. The body must be a JSON object; an array or invalid JSON throws from
        /// JObject.Parse and is not caught.
        /// </summary>
        public async Task<Result<object>> GetExceptionsAsync()
        {
            using (var request = new HttpRequestMessage
            {
                RequestUri = new Uri(ApiRoot + "/training/exceptions"),
                Method = HttpMethod.Get
            })
            {
                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var body = JObject.Parse(await response.Content.ReadAsStringAsync());
                            return Result<object>.Success(body);
                        }

                        return Result<object>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<object>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Same flow as GetExceptionsAsync against the weights endpoint; the result is a JObject
        /// typed as object.
        /// </summary>
        public async Task<Result<object>> GetWeightsAsync()
        {
            using (var request = new HttpRequestMessage
            {
                RequestUri = new Uri(ApiRoot + "/training/weights"),
                Method = HttpMethod.Get
            })
            {
                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var body = JObject.Parse(await response.Content.ReadAsStringAsync());
                            return Result<object>.Success(body);
                        }

                        return Result<object>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<object>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Fetches a single vault item by its uuid and its vault's uuid. WrapResult turns the
        /// deserialised item into a success result.
        /// </summary>
        public async Task<Result<ApiVaultItem>> GetVaultItemAsync(string uuid, string vaultUuid)
        {
            using (var request = new HttpRequestMessage
            {
                RequestUri = new Uri(ApiRoot + $"/vaultitem?uuid={uuid}&vaultUuid={vaultUuid}"),
                Method = HttpMethod.Get
            })
            {
                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<ApiVaultItem>(await response.Content.ReadAsStringAsync())
                                .WrapResult();
                        }

                        return Result<ApiVaultItem>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<ApiVaultItem>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Returns every item of the given vault as the server encodes them. vault must be non-null
        /// because its Uuid is read to build the query.
        /// </summary>
        public async Task<Result<List<ApiVaultItem>>> GetVaultItemsAsync(Vault vault)
        {
            using (var request = new HttpRequestMessage
            {
                RequestUri = new Uri(ApiRoot + $"/vault?vaultUuid={vault.Uuid}"),
                Method = HttpMethod.Get
            })
            {
                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert
                                .DeserializeObject<List<ApiVaultItem>>(await response.Content.ReadAsStringAsync())
                                .WrapResult();
                        }

                        return Result<List<ApiVaultItem>>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<List<ApiVaultItem>>.Failure(HandleException(e));
                }
            }
        }


        /// <summary>
        /// Named without the Async suffix but awaited like the others. It posts the vault uuid and
        /// a list of item uuids, and returns the items the server sends back for export.
        /// </summary>
        public async Task<Result<List<ApiVaultItem>>> GetExportItemsForVault(string vaultUuid, List<string> itemUuids)
        {
            var dataObject = new Dictionary<string, object>()
            {
                {"vaultUuid", vaultUuid},
                {"items", itemUuids}
            };
            var body = new StringContent(JsonConvert.SerializeObject(dataObject), Encoding.UTF8,
                JsonContentType);
            try
            {
                using (var response = await HttpClient.PostAsync(
                    ApiRoot + $"/vaultitem/export", body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert
                            .DeserializeObject<List<ApiVaultItem>>(await response.Content.ReadAsStringAsync())
                            .WrapResult();
                    }

                    return Result<List<ApiVaultItem>>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<List<ApiVaultItem>>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// The server returns a list of groups, and only the first group's vaults are used.
        /// </summary>
        public async Task<Result<List<Vault>>> GetVaultsAsync()
        {
            using (var request = new HttpRequestMessage
            {
                RequestUri = new Uri(ApiRoot + "/groups"),
                Method = HttpMethod.Get
            })
            {
                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // An empty array gives a null group, which the next line turns into an
                            // empty vault list rather than a failure.
                            var group = JsonConvert
                                .DeserializeObject<List<VaultGroup>>(await response.Content.ReadAsStringAsync()).FirstOrDefault();
                            return Result<List<Vault>>.Success(group?.Vaults ?? new List<Vault>());
                        }

                        return Result<List<Vault>>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<List<Vault>>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Second login step: posts the value m1 under the device id passed in, not the cached
        /// DeviceId. Success needs both a parsable body and a non-empty set-cookie header. The
        /// tuple holds the evidence and the auth token taken from that header.
        /// </summary>
        public async Task<Result<(LoginEvidence, string)>> LoginEvidenceAsync(string m1, string deviceId)
        {
            var body = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    {"m1", m1}
                }),
                Encoding.UTF8,
                JsonContentType);
            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = new Uri(ApiRoot + "/user/login/evidence");
                request.Method = HttpMethod.Post;
                request.Content = body;
                request.Headers.Add(ObroRiaDeviceIdHeader, deviceId);

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var loginEvidence =
                                JsonConvert.DeserializeObject<LoginEvidence>(await response.Content.ReadAsStringAsync());

                            // TryGetValues leaves headerValues null when the header is absent,
                            // which the null-conditional below handles.
                            response.Headers.TryGetValues(ObroRiaSetCookieHeader, out var headerValues);
                            var authToken = headerValues?.FirstOrDefault();

                            // A 2xx response without the token header is still reported as a
                            // failure with subtype MissingAuthToken.
                            if (string.IsNullOrEmpty(authToken))
                            {
                                return Result<(LoginEvidence, string)>.Failure(ErrorType.ApiClientError,
                                    ErrorSubType.MissingAuthToken);
                            }

                            return Result<(LoginEvidence evidence, string authToken)>.Success((loginEvidence,
                                authToken));
                        }

                        return Result<(LoginEvidence, string)>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<(LoginEvidence, string)>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// First login step: posts the email and the value a under the keys "email" and "A", and
        /// deserialises the server's reply into LoginInitResponse.
        /// </summary>
        public async Task<Result<LoginInitResponse>> LoginInitAsync(string email, string a)
        {
            var bodyKeys = new Dictionary<string, string>
            {
                {"email", email},
                {"A", a}
            };
            // Reading DeviceId here fills the cache on first use. The id is sent as a body field
            // whose key is the header name string, and it is left out entirely when the account
            // service has none.
            if (DeviceId != null)
            {
                bodyKeys.Add(ObroRiaDeviceIdHeader, DeviceId);
            }

            var body = new StringContent(JsonConvert.SerializeObject(bodyKeys), Encoding.UTF8, JsonContentType);

            try
            {
                using (var response = await HttpClient.PostAsync("/user/login/initialise", body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<LoginInitResponse>(await response.Content.ReadAsStringAsync())
                            .WrapResult();
                    }

                    return Result<LoginInitResponse>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<LoginInitResponse>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Posts an empty text/plain body, since the endpoint takes no data. Only the status
        /// decides the result.
        /// </summary>
        public async Task<Result> LogoutAsync()
        {
            var body = new StringContent("", Encoding.UTF8, "text/plain");

            try
            {
                using (var response = await HttpClient.PostAsync("/user/logout", body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return Result.Success();
                    }

                    return Result.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Checks that the current session still belongs to the given email, and returns the auth
        /// token from the response headers. email must be non-null because it is lowercased before
        /// comparing.
        /// </summary>
        public async Task<Result<string>> CheckAuthTokenAsync(string email)
        {
            try
            {
                using (var response = await HttpClient.GetAsync(ApiRoot + "/user/authenticated"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var body =
                            JsonConvert.DeserializeObject<UserAuthenticatedResponse>(
                                await response.Content.ReadAsStringAsync());
                        if (!email.ToLower().Equals(body.Email))
                        {
                            return Result<string>.Failure(ErrorType.ApiClientError, ErrorSubType.EmailMismatch);
                        }

                        // The token is read only after the email check passes, so a mismatch wins
                        // over a missing token.
                        response.Headers.TryGetValues(ObroRiaSetCookieHeader, out var values);
                        var authToken = values?.FirstOrDefault();

                        if (string.IsNullOrEmpty(authToken))
                        {
                            return Result<string>.Failure(ErrorType.ApiClientError,
                                ErrorSubType.MissingAuthToken);
                        }

                        return authToken.WrapResult();
                    }

                    return Result<string>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<string>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Posts a new key ring and verifier for the email, in the same shape as account creation.
        /// On success it returns the fresh auth token from the set-cookie header, failing with
        /// MissingAuthToken when the header is absent or empty.
        /// </summary>
        public async Task<Result<string>> UpdateCredentialsAsync(string email, KeyRing keyRing,
            SrpVerifier srpParameters)
        {
            var body = new Dictionary<string, object>()
            {
                {"email", email},
                {"keypair", keyRing},
                {"srp_parameters", srpParameters},
            };

            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = new Uri(ApiRoot + "/user/update");
                request.Method = HttpMethod.Post;
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8,
                    JsonContentType);

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            response.Headers.TryGetValues(ObroRiaSetCookieHeader, out var values);
                            var authToken = values?.FirstOrDefault();

                            if (string.IsNullOrEmpty(authToken))
                            {
                                return Result<string>.Failure(ErrorType.ApiClientError,
                                    ErrorSubType.MissingAuthToken);
                            }

                            return authToken.WrapResult();
                        }

                        return Result<string>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<string>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Posts one vault item directly, outside the batch endpoint. The server must echo the
        /// request id header and return a non-null item. The result pairs the returned item with
        /// the echoed id.
        /// </summary>
        public async Task<Result<Tuple<ApiVaultItem,
            string>>> PostVaultItemAsync(ApiVaultItem item)
        {
            // Sends a copy of the item built by the vault item service. The fourth argument is an
            // empty string when the item has no PreviousUuid and the item's ItemUuid otherwise;
            // the remaining arguments are an empty string or null. The same call appears in
            // BuildPostVaultItemOperation.
            ApiVaultItem itemToPostData = VaultItemService.CloneVaultItem(item, "", null, string.IsNullOrEmpty(item.PreviousUuid) ? "" : item.ItemUuid, null,
                null, null);

            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = new Uri(ApiRoot + "/vaultitem");
                request.Method = HttpMethod.Post;
                request.Content = new StringContent(JsonConvert.SerializeObject(itemToPostData), Encoding.UTF8,
                    JsonContentType);
                // item.Uuid is used as the request id so the echoed header can be returned
                // alongside the stored item.
                request.Headers.Add(ObroRiaRequestIdHeader, item.Uuid);

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // headerValues is only read when hasHeader is true, which the
                            // condition below checks before calling Count.
                            bool hasHeader =
                            response.Headers.TryGetValues(ObroRiaRequestIdHeader,
                                out var headerValues);
                            var result = JsonConvert
                                .DeserializeObject<ApiVaultItem>(
                                    await response.Content.ReadAsStringAsync());
                            if (result != null && hasHeader && headerValues.Count() > 0)
                            {
                                return Result<Tuple<ApiVaultItem, string>>.Success(
                                    new Tuple<ApiVaultItem, string>(result, headerValues.First()));
                            }

                            // A success status with a null body or no echoed id is reported as a
                            // plain ApiClientError with no subtype.
                            return Result<Tuple<ApiVaultItem, string>>.Failure(
                                new Error(ErrorType.ApiClientError));
                        }

                        return Result<Tuple<ApiVaultItem, string>>.Failure(
                            await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<Tuple<ApiVaultItem, string>>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Picks the endpoint and size limit from account and vault state, truncates the body to
        /// fit, and then posts it. feedback.FeedbackBody must be non-null because its Length is
        /// read.
        /// </summary>
        public async Task<Result> SubmitFeedbackAsync(Feedback feedback)
        {
            var maxLength = FeedbackMaxLength;
            string endpointPath = "/feedback";

            // Without an account, or with the vault not unlocked, feedback goes to the limited
            // endpoint and the smaller limit applies.
            if (!AccountInfoService.HasAccount() || VaultService.GetVaultStatus() != VaultStatus.Unlocked)
            {
                endpointPath += "/limited";
                maxLength = FeedbackLimitedMaxLength;
            }

            // For example, a 100000-character body sent while locked is cut to its first 92160
            // characters, and the same body sent while unlocked is sent whole.
            if (feedback.FeedbackBody.Length > maxLength)
            {
                // A new Feedback is built from the cut text, so any other state on the original
                // object is not carried over.
                feedback = new Feedback(feedback.FeedbackBody.Substring(0, maxLength));
            }

            var body = new StringContent(JsonConvert.SerializeObject(feedback), Encoding.UTF8, JsonContentType);
            try
            {
                using (var response = await HttpClient.PostAsync(endpointPath, body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return Result.Success();
                    }

                    return Result.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Fetches the account's key ring from the keypair endpoint.
        /// </summary>
        public async Task<Result<KeyRing>> GetKeyRingAsync()
        {
            try
            {
                using (var response = await HttpClient.GetAsync(ApiRoot + "/user/keypair"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<KeyRing>(await response.Content.ReadAsStringAsync())
                            .WrapResult();
                    }

                    return Result<KeyRing>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<KeyRing>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Fetches the server's sync list for one vault. vault must be non-null because its Uuid
        /// builds the query.
        /// </summary>
        public async Task<Result<VaultSyncList>> GetVaultSyncListAsync(Vault vault)
        {
            try
            {
                using (var response = await HttpClient.GetAsync(ApiRoot + $"/vault/sync?vaultUuid={vault.Uuid}"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<VaultSyncList>(await response.Content.ReadAsStringAsync())
                            .WrapResult();
                    }

                    return Result<VaultSyncList>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<VaultSyncList>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Sends many vault operations in one POST and returns one response per array element, in
        /// the order the server lists them. Failed elements are logged and kept with a null item,
        /// so the overall result is a success whenever the batch request itself succeeds. T only
        /// affects how the request bodies serialise.
        /// </summary>
        public async Task<Result<List<BatchOperationResponse<ApiVaultItem>>>> SendBatchVaultItemRequestAsync<T>(
            List<BatchOperationRequest<T>> operations)
        {
            var body = new StringContent(JsonConvert.SerializeObject(operations), Encoding.UTF8,
                JsonContentType);
            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = new Uri(ApiRoot + "/batch");
                request.Method = HttpMethod.Post;
                request.Content = body;

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string responseAsString = await response.Content.ReadAsStringAsync();
                            var operationResponses = new List<BatchOperationResponse<ApiVaultItem>>();
                            // Parsed dynamically because each element's body is read only when its
                            // status is a success. The response must be a JSON array, or
                            // JArray.Parse throws and the exception is not caught.
                            dynamic bodyJson = JArray.Parse(responseAsString);
                            foreach (dynamic jsonObj in bodyJson)
                            {
                                ApiVaultItem itemBody = null;
                                // Only 200 and 201 count as per-operation success. Any other
                                // status, such as 409, leaves itemBody null.
                                if (jsonObj.status == 200 || jsonObj.status == 201)
                                {
                                    itemBody = ParseApiVaultItem(jsonObj.body);
                                }
                                else
                                {
                                    LoggerService.Log($"ApiClientService: Batch VaultItem request error {jsonObj.status}: \n {jsonObj.ToString()}", LogLevel.Warn);
                                }
                                // Every element must carry id, status and from fields; a missing
                                // one makes the dynamic ToString or cast throw, and that exception
                                // is not caught.
                                operationResponses.Add(new BatchOperationResponse<ApiVaultItem>(jsonObj.id.ToString(), (int)jsonObj.status, jsonObj.from.ToString(), itemBody));
                            }

                            return Result<List<BatchOperationResponse<ApiVaultItem>>>.Success(operationResponses);
                        }

                        return Result<List<BatchOperationResponse<ApiVaultItem>>>.Failure(
                            await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<List<BatchOperationResponse<ApiVaultItem>>>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Builds an ApiVaultItem by hand from a dynamic JSON object. A null body gives null, and a
        /// missing dateSynced gives a null date.
        /// </summary>
        private ApiVaultItem ParseApiVaultItem(dynamic body)
        {
            if (body == null)
            {
                return null;
            }

            DateTime? dateSynced = null;
            // dateSynced is read as milliseconds since the Unix epoch in UTC, so a value of 1500
            // yields the epoch plus 1.5 seconds.
            if (body.dateSynced != null)
            {
                var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var timestamp = (double) body.dateSynced;
                dateSynced = dateTime.AddMilliseconds(timestamp);
            }

            return new ApiVaultItem((string) body.uuid, (string) body.vaultUuid, (string) body.itemUuid,
                (string) body.previousUuid, (string) body.keyGenerator, dateSynced, (string) body.metadata,
                (string) body.encryptedContent);
        }

        /// <summary>
        /// Fetching an item through a batch is itself a POST to the batch item path, with a body
        /// holding only the uuid and vault uuid.
        /// </summary>
        public BatchOperationRequest<ApiVaultItem> BuildGetVaultItemOperation(string id, string uuid, string vaultUuid)
        {
            var getApiVaultItemBodyModel =
                new ApiVaultItem(uuid, vaultUuid, null, null, null, null, null, null);
            return new BatchOperationRequest<ApiVaultItem>(id, "POST", "/vaultitem/batch", getApiVaultItemBodyModel);
        }

        /// <summary>
        /// Builds the batch form of PostVaultItemAsync, using the same cloned copy of the item.
        /// </summary>
        public BatchOperationRequest<ApiVaultItem> BuildPostVaultItemOperation(string id, ApiVaultItem item)
        {
            ApiVaultItem itemToPostData = VaultItemService.CloneVaultItem(item, "", null, string.IsNullOrEmpty(item.PreviousUuid) ? "" : item.ItemUuid, null,
                null, null);

            // Instantiates and decrypts the item to test for an OTP. Only a login item whose
            // decrypted form has a non-empty OTP is wrapped; every other item is sent as the plain
            // copy.
            if (VaultItemService.InstantiateVaultItem(item) is LoginItem loginItem &&
                !string.IsNullOrEmpty(VaultItemService.DecryptLoginItem(loginItem)?.OTP))
            {
                // Wraps the copy in VersionedApiVaultItem with the literal version string
                // "w1.4.0".
                itemToPostData = new VersionedApiVaultItem(itemToPostData, "w1.4.0");
            }

            return new BatchOperationRequest<ApiVaultItem>(id, "POST", "/vaultitem", itemToPostData);
        }

        /// <summary>
        /// Deletion is a POST whose body holds only the pending delete's uuid and vault uuid.
        /// </summary>
        public BatchOperationRequest<ApiVaultItem> BuildDeleteVaultItemOperation(string id,
            PendingDelete pendingDelete)
        {
            var postApiVaultItemBodyModel = new ApiVaultItem(pendingDelete.Uuid, pendingDelete.VaultUuid, null, null, null, null, null, null);
            return new BatchOperationRequest<ApiVaultItem>(id, "POST", "/vaultitem/delete", postApiVaultItemBodyModel);
        }

        /// <summary>
        /// Posts the vault object unchanged as the batch body.
        /// </summary>
        public BatchOperationRequest<Vault> BuildPostVaultOperation(string id, Vault vault)
        {
            return new BatchOperationRequest<Vault>(id, "POST", "/vault", vault);
        }

        /// <summary>
        /// Registers a certificate hash passed in the query string. The body is empty text/plain
        /// because the endpoint reads only the query.
        /// </summary>
        public async Task<Result> RegisterBrowserAsync(string certificateHash)
        {
            var body = new StringContent("", Encoding.UTF8, "text/plain");

            try
            {
                using (var response =
                    await HttpClient.PostAsync("/extension/pk/register?pk_hash=" + certificateHash, body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return Result.Success();
                    }

                    return Result.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Posts a client event to the authenticated endpoint. The parameter is named e, so the
        /// catch variable is named ex.
        /// </summary>
        public async Task<Result> SendEventAsync(ClientEvent e)
        {
            var body = new StringContent(JsonConvert.SerializeObject(e), Encoding.UTF8, JsonContentType);

            try
            {
                using (var response = await HttpClient.PostAsync("/events/add", body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return Result.Success();
                    }

                    return Result.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception ex) when (ShouldHandleException(ex))
            {
                return Result.Failure(HandleException(ex));
            }
        }

        /// <summary>
        /// Same as SendEventAsync but to the unauthenticated endpoint. This method does not itself
        /// send anything from Diagnostics.
        /// </summary>
        public async Task<Result> SendEventUnauthenticatedAsync(ClientEvent e)
        {
            var body = new StringContent(JsonConvert.SerializeObject(e), Encoding.UTF8, JsonContentType);

            try
            {
                using (var response = await HttpClient.PostAsync("/events/add_unauth", body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return Result.Success();
                    }

                    return Result.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception ex) when (ShouldHandleException(ex))
            {
                return Result.Failure(HandleException(ex));
            }
        }

        /// <summary>
        /// Posts an analytics event, choosing the endpoint by the same account and vault test as
        /// SubmitFeedbackAsync.
        /// </summary>
        public async Task<Result> SendHivemindEventAsync(HivemindEvent e)
        {
            var endpointPath = "/analytics";

            // For example, an account with a locked vault sends to "/analytics/noauth", and only
            // an unlocked vault uses "/analytics".
            if (!AccountInfoService.HasAccount() || VaultService.GetVaultStatus() != VaultStatus.Unlocked)
            {
                endpointPath += "/noauth";
            }

            var body = new StringContent(JsonConvert.SerializeObject(e), Encoding.UTF8, JsonContentType);

            try
            {
                using (var response = await HttpClient.PostAsync(endpointPath, body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return Result.Success();
                    }

                    return Result.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception ex) when (ShouldHandleException(ex))
            {
                return Result.Failure(HandleException(ex));
            }
        }

        /// <summary>
        /// Fetches the list of achievement unlocks for the account.
        /// </summary>
        public async Task<Result<List<AchievementUnlock>>> GetAchievementsAsync()
        {
            try
            {
                using (var response = await HttpClient.GetAsync(ApiRoot + "/achievements"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert
                            .DeserializeObject<List<AchievementUnlock>>(await response.Content.ReadAsStringAsync()).WrapResult();
                    }

                    return Result<List<AchievementUnlock>>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<List<AchievementUnlock>>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Marks an achievement as completed. The request has no content, and the id goes into the
        /// query string as given.
        /// </summary>
        public async Task<Result> PostAchievementCompletedAsync(string achievementId)
        {
            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = new Uri(ApiRoot + $"/achievements/update?id={achievementId}");
                request.Method = HttpMethod.Post;

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return Result.Success();
                        }

                        return Result.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Same shape as PostAchievementCompletedAsync, marking the achievement as seen instead.
        /// </summary>
        public async Task<Result> PostAchievementSeenAsync(string achievementId)
        {
            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = new Uri(ApiRoot + $"/achievements/seen?id={achievementId}");
                request.Method = HttpMethod.Post;

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return Result.Success();
                        }

                        return Result.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Returns the threshold as a plain integer body. A 204 No Content yields -1, which callers
        /// get as a success value rather than an error.
        /// </summary>
        public async Task<Result<int>> GetAchievementDiscountThreshold()
        {
            try
            {
                using (var response = await HttpClient.GetAsync(ApiRoot + "/achievements/discountThreshold"))
                {
                    // Requires exactly 200, not any 2xx, and a body that parses as an int: "42"
                    // gives 42.
                    if (response.StatusCode == HttpStatusCode.OK && int.TryParse(await response.Content.ReadAsStringAsync(), out int result))
                    {
                        return result.WrapResult();
                    }

                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        return (-1).WrapResult();
                    }

                    // A 200 whose body is not an integer also reaches this line.
                    // ErrorFromResponseCode then maps 200 to a plain ApiClientError with no
                    // subtype.
                    return Result<int>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<int>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Asks whether the login changed for this device. 201 Created means true, and any other
        /// success code such as 200 means false.
        /// </summary>
        public async Task<Result<bool>> GetLoginChangedAsync()
        {
            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = new Uri(ApiRoot + "/user/loginChanged");
                request.Method = HttpMethod.Get;
                // Reads the cached DeviceId, so after a vault lock the id is fetched again from
                // the account service here.
                request.Headers.Add(ObroRiaDeviceIdHeader, DeviceId);

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            if (response.StatusCode == HttpStatusCode.Created)
                            {
                                return Result<bool>.Success(true);
                            }

                            return Result<bool>.Success(false);
                        }

                        return Result<bool>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<bool>.Failure(HandleException(e));
                }
            }
        }

        public async Task<Result<PaymentInfo>> GetPaymentInfoAsync()
        {
            try
            {
                using (var response = await HttpClient.GetAsync(ApiRoot + "/account/paymentInfo"))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert
                            .DeserializeObject<PaymentInfo>(await response.Content.ReadAsStringAsync())
                            .WrapResult();
                    }

                    return Result<PaymentInfo>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<PaymentInfo>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Returns the raw response body as the token string, with no JSON parsing.
        /// </summary>
        public async Task<Result<string>> GetLoginTokenAsync()
        {
            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = new Uri(ApiRoot + "/account/loginToken");
                request.Method = HttpMethod.Get;
                request.Headers.Add(ObroRiaDeviceIdHeader, DeviceId);

                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return (await response.Content.ReadAsStringAsync()).WrapResult();
                        }

                        return Result<string>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<string>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Builds an authenticated web login link on ApiRoot that redirects to the given target.
        /// Any failure, including a failed token request, collapses into one
        /// AuthenticationError/Unauthorized result, so the token call's own error subtype is not
        /// passed on.
        /// </summary>
        private async Task<Result<string>> GetAuthLinkAsync(string redirect, string coupon = null)
        {
            var param = new Dictionary<string, string>
            {
                {"redirect", redirect}
            };
            // An empty or null coupon leaves the parameter out entirely.
            if (!string.IsNullOrEmpty(coupon))
            {
                param.Add("coupon", coupon);
            }

            try
            {
                // The token request carries the device id header. Its failure result is ignored
                // here, and the method falls through to the generic error below.
                var result = await GetLoginTokenAsync();
                if (result.IsSuccess)
                {
                    param.Add("token", result.Value);
                    // Joins the pairs with "&" and no escaping. With redirect "upgrade", coupon
                    // "ABC" and token "t", the dictionary enumerates them as added and the link
                    // ends in "/web/account/login?redirect=upgrade&coupon=ABC&token=t".
                    return (ApiRoot + "/web/account/login?" +
                            param.Select(p => p.Key + "=" + p.Value).Aggregate((total, item) => total + "&" + item))
                        .WrapResult();
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                // Do nothing
            }

            return Result<string>.Failure(ErrorType.AuthenticationError, ErrorSubType.Unauthorized);
        }

        /// <summary>
        /// Delegates with a null coupon, so the link has only the redirect and token parameters.
        /// </summary>
        public async Task<Result<string>> GetUpgradeLinkAsync()
        {
            return await GetUpgradeLinkAsync(null);
        }

        public async Task<Result<string>> GetUpgradeLinkAsync(string coupon)
        {
            return await GetAuthLinkAsync("upgrade", coupon);
        }

        /// <summary>
        /// Same as the upgrade link but with the redirect set to "account" and never a coupon.
        /// </summary>
        public async Task<Result<string>> GetAccountLinkAsync()
        {
            return await GetAuthLinkAsync("account");
        }

        /// <summary>
        /// Downloads from an arbitrary absolute URL with a fresh client. Neither the base address
        /// nor the default headers apply to this request.
        /// </summary>
        public async Task<Result<byte[]>> GetFileBytesAsync(string downloadUrl)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    return (await httpClient.GetByteArrayAsync(
                        downloadUrl)).WrapResult();
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                // Every handled exception here becomes a bare ApiClientError; unlike
                // HandleException, nothing is logged and no subtype is set.
                return Result<byte[]>.Failure(ErrorType.ApiClientError);
            }
        }

        /// <summary>
        /// Sends a HEAD request and returns the Last-Modified header converted to UTC. The optional
        /// client lets callers reach hosts outside the API; by default the shared client is used.
        /// </summary>
        private async Task<Result<DateTime>> GetLastModifiedAsync(string path, HttpClient httpClient = null)
        {
            httpClient = httpClient ?? HttpClient;
            using (var request = new HttpRequestMessage
            {
                RequestUri = new Uri(path),
                Method = HttpMethod.Head
            })
            {
                try
                {
                    using (var response = await httpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // A success response without a Last-Modified header falls through to
                            // the error path. There, ErrorFromResponseCode maps the 2xx code to a
                            // plain ApiClientError.
                            if (response.Content.Headers.LastModified != null)
                            {
                                var result = (DateTimeOffset) response.Content.Headers.LastModified;
                                return result.UtcDateTime.WrapResult();
                            }
                        }

                        return Result<DateTime>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<DateTime>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Requests the domain list with public suffixes excluded by a query flag, and deserialises
        /// it into Domains.
        /// </summary>
        public async Task<Result<Domains>> GetDomainsAsync()
        {
            using (var request = new HttpRequestMessage
            {
                RequestUri = new Uri(ApiRoot + "/domains?excludePublicSuffixes=true"),
                Method = HttpMethod.Get
            })
            {
                try
                {
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert
                                .DeserializeObject<Domains>(await response.Content.ReadAsStringAsync()).WrapResult();
                        }

                        return Result<Domains>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
                catch (Exception e) when (ShouldHandleException(e))
                {
                    return Result<Domains>.Failure(HandleException(e));
                }
            }
        }

        /// <summary>
        /// Uses a fresh client so the public suffix host receives no client-version or device-name
        /// header. That client is disposed when the awaited check finishes.
        /// </summary>
        public async Task<Result<DateTime>> GetPublicSuffixListLastModifiedAsync()
        {
            using (var httpClient = new HttpClient())
            {
                return await GetLastModifiedAsync("https://publicsuffix.org/list/public_suffix_list.dat", httpClient);
            }
        }

        /// <summary>
        /// Downloads the public suffix list with a fresh client and no API headers. The caller owns
        /// the returned MemoryStream and is responsible for disposing it.
        /// </summary>
        public async Task<Result<System.IO.Stream>> GetPublicSuffixListAsync()
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    using (var response = await httpClient.GetAsync("https://publicsuffix.org/list/public_suffix_list.dat"))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The content is copied into memory before the response is disposed,
                            // and rewound so callers read it from the start.
                            var stream = new System.IO.MemoryStream();
                            await response.Content.CopyToAsync(stream);
                            stream.Position = 0;
                            return Result<System.IO.Stream>.Success(stream);
                        }

                        return Result<System.IO.Stream>.Failure(await HandleErrorResponseAsync(response));
                    }
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<System.IO.Stream>.Failure(HandleException(e));
            }
        }

        /// <summary>
        /// Uploads the ciphertext as a message marked destroyOnView, and then builds a share link
        /// on the site root. The server returns the message id as the raw body.
        /// </summary>
        public async Task<Result<string>> ShareSecretMessageAsync(SecretMessage message)
        {
            var bodyKeys = new Dictionary<string, object>
            {
                {"encryptedContent", message.EncryptedData.Ciphertext},
                {"destroyOnView", true}
            };
            var body = new StringContent(JsonConvert.SerializeObject(bodyKeys), Encoding.UTF8, JsonContentType);
            try
            {
                using (var response = await HttpClient.PostAsync(ApiRoot + "/secretmessage", body))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var serverMessageId = await response.Content.ReadAsStringAsync();
                        // The nonce is escaped because it is placed into a query parameter.
                        var nonce = Uri.EscapeDataString(message.EncryptedData.Nonce);
                        // The key goes after "#", in the URL fragment, and browsers do not send
                        // fragments to the server in requests. The link therefore looks like
                        // SiteRoot + "/item-share?u=<id>&n=<nonce>#<key>".
                        return (SiteRoot + $"/item-share?u={serverMessageId}&n={nonce}#{message.Key}").WrapResult();
                    }

                    return Result<string>.Failure(await HandleErrorResponseAsync(response));
                }
            }
            catch (Exception e) when (ShouldHandleException(e))
            {
                return Result<string>.Failure(HandleException(e));
            }
        }
    }
}
