// Stand-in for the product's web API server, which can't be had: written from the calls that
// 005_ObroRiaServices' ApiClientService makes (and the services that read its answers), with only
// those endpoints. State lives in memory. SRP-6a and the transport-layer encryption are in
// Crypto.cs; billing always answers unpaid.
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5123
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ObroRia.Stubs.ApiServer;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5123");
}
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

var app = builder.Build();
new Server().Map(app);
app.Run();

namespace ObroRia.Stubs.ApiServer
{
    internal sealed class Server
    {
        private const string CookieHeader = "obroria-cookie";
        private const string SetCookieHeader = "set-obroria-cookie";
        private const string TleHeader = "obroria-tle";
        private const string DeviceIdHeader = "obroria-device-id";
        private const string RequestIdHeader = "obroria-request-id";
        private const int KeptMessages = 20;

        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
        private readonly Dictionary<string, PendingLogin> _pendingLogins = new Dictionary<string, PendingLogin>();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, Queue<string>> _messages = new Dictionary<string, Queue<string>>();
        private readonly Dictionary<string, string> _secretMessages = new Dictionary<string, string>();

        // The achievements the app defines (005's achievement_definitions.json, embedded): each
        // account holds a state for each.
        private static readonly string[] AchievementIds = JsonNode.Parse(typeof(Server).Assembly.GetManifestResourceStream("achievement_definitions.json"))
            .AsArray().Select(a => (string) a["achievementId"]).ToArray();

        public void Map(WebApplication app)
        {
            app.Use(TransportLayerAsync);

            app.MapPost("/user/create", Handle(false, CreateUser));
            app.MapPost("/user/login/initialise", Handle(false, LoginInitialise));
            app.MapPost("/user/login/evidence", Handle(false, LoginEvidence));
            app.MapGet("/user/authenticated", Handle(true, c =>
            {
                IssueToken(c.Context, c.Session);
                return Json(new JsonObject { ["email"] = c.Account.Email });
            }));
            app.MapPost("/user/update", Handle(true, UpdateUser));
            app.MapGet("/user/keypair", Handle(true, c => Results.Content(c.Account.KeyPair, "application/json")));
            app.MapPost("/user/logout", Handle(true, c =>
            {
                foreach (var token in _sessions.Where(s => s.Value == c.Session).Select(s => s.Key).ToList())
                {
                    _sessions.Remove(token);
                }
                return Results.Ok();
            }));
            // Asked while the vault is locked, so without a token: the device id header names the
            // device.
            app.MapGet("/user/loginChanged", Handle(false, c =>
                _devices.TryGetValue(c.Context.Request.Headers[DeviceIdHeader].ToString(), out var device)
                    ? Results.StatusCode(device.CredentialsVersionAtLogin != device.Account.CredentialsVersion ? 201 : 200)
                    : Results.Unauthorized()));

            app.MapGet("/groups", Handle(true, c =>
            {
                var account = c.Account;
                var vaults = account.Vaults.Select(v => (JsonNode) new JsonObject
                {
                    ["uuid"] = v.Key, ["name"] = account.VaultNames.GetValueOrDefault(v.Key), ["dateSynced"] = v.Value
                });
                return Json(new JsonArray(new JsonObject
                {
                    ["uuid"] = account.GroupUuid, ["vaults"] = new JsonArray(vaults.ToArray())
                }));
            }));
            app.MapGet("/vault/sync", Handle(true, c =>
            {
                var vaultUuid = c.Query("vaultUuid");
                if (!HasVault(c.Account, vaultUuid))
                {
                    return Results.NotFound();
                }
                var live = c.Account.Items.Values.Where(i => i.VaultUuid == vaultUuid).Select(i => (JsonNode) new JsonObject
                {
                    ["uuid"] = i.Uuid, ["itemUuid"] = i.ItemUuid, ["shouldBeRevealed"] = !string.IsNullOrEmpty(i.Content)
                });
                var deleted = c.Account.Deleted.Where(i => i.VaultUuid == vaultUuid).Select(i => (JsonNode) new JsonObject { ["uuid"] = i.Uuid, ["itemUuid"] = i.ItemUuid });
                return Json(new JsonObject
                {
                    ["vaultItems"] = new JsonArray(live.ToArray()), ["deletedVaultItems"] = new JsonArray(deleted.ToArray())
                });
            }));
            app.MapPost("/batch", Handle(true, Batch));
            app.MapGet("/vaultitem", Handle(true, c => Answer(GetItem(c.Account, c.Query("uuid"), c.Query("vaultUuid")))));
            app.MapGet("/vault", Handle(true, c => HasVault(c.Account, c.Query("vaultUuid"))
                ? Json(new JsonArray(c.Account.Items.Values.Where(i => i.VaultUuid == c.Query("vaultUuid")).Select(i => (JsonNode) i.ToJson()).ToArray()))
                : Results.NotFound()));
            app.MapPost("/vaultitem", Handle(true, c =>
            {
                c.Context.Response.Headers[RequestIdHeader] = c.Context.Request.Headers[RequestIdHeader];
                return Answer(PostItem(c.Account, c.Json));
            }));
            app.MapPost("/vaultitem/export", Handle(true, c =>
            {
                if (!HasVault(c.Account, Str(c.Json, "vaultUuid")) || Prop(c.Json, "items")?.ValueKind != JsonValueKind.Array)
                {
                    return Results.BadRequest();
                }
                var items = Prop(c.Json, "items").Value.EnumerateArray()
                    .Select(u => c.Account.Items.TryGetValue(u.ToString(), out var i) ? i.ToJson() : null)
                    .Where(i => i != null);
                return Json(new JsonArray(items.Cast<JsonNode>().ToArray()));
            }));

            // Billing stand-in: always unpaid, never a full version.
            app.MapGet("/account/paymentInfo", Handle(true, c => Json(new JsonObject { ["isTrial"] = false, ["fullVersionUntil"] = null })));
            app.MapGet("/account/loginToken", Handle(true, c => Results.Text(NewId(), "text/plain")));

            app.MapGet("/achievements", Handle(true, c => Json(new JsonArray(c.Account.Achievements.Select(a => (JsonNode) new JsonObject
            {
                ["achievementId"] = a.Key, ["completed"] = a.Value.Completed, ["watched"] = null,
                ["timestamp"] = a.Value.Timestamp?.ToString("o"), ["groupId"] = null, ["priority"] = 0,
                ["freshUntil"] = null, ["seen"] = a.Value.Seen, ["eligibleForDiscount"] = false
            }).ToArray()))));
            app.MapPost("/achievements/update", Handle(true, c => UpdateAchievement(c, a =>
            {
                a.Timestamp = a.Completed ? a.Timestamp : DateTime.UtcNow;
                a.Completed = true;
            })));
            app.MapPost("/achievements/seen", Handle(true, c => UpdateAchievement(c, a => a.Seen = true)));
            app.MapGet("/achievements/discountThreshold", Handle(true, c => Results.NoContent()));

            foreach (var (path, auth) in new[]
                     {
                         ("/events/add", true), ("/events/add_unauth", false), ("/analytics", true),
                         ("/analytics/noauth", false), ("/feedback", true), ("/feedback/limited", false)
                     })
            {
                app.MapPost(path, Handle(auth, c => Keep(path, c.Body)));
            }
            app.MapPost("/extension/pk/register", Handle(false, c => Keep("/extension/pk/register", c.Query("pk_hash"))));
            app.MapPost("/secretmessage", Handle(true, c =>
            {
                var content = Str(c.Json, "encryptedContent");
                if (string.IsNullOrEmpty(content))
                {
                    return Results.BadRequest();
                }
                var id = NewId();
                _secretMessages[id] = content;
                return Results.Text(id, "text/plain");
            }));
            app.MapGet("/domains", Handle(false, c => Json(new JsonObject())));
        }

        /// <summary>
        /// A request with obroria-tle: 1 is decrypted with the transport key of the session its
        /// token names, and its answer is encrypted with the same key.
        /// </summary>
        private async Task TransportLayerAsync(HttpContext context, RequestDelegate next)
        {
            if (context.Request.Headers[TleHeader] != "1")
            {
                await next(context);
                return;
            }

            var session = SessionOf(context);
            if (session == null)
            {
                context.Response.StatusCode = 401;
                return;
            }

            byte[] plaintext = null;
            try
            {
                using (var message = await JsonDocument.ParseAsync(context.Request.Body))
                {
                    plaintext = Tle.Decrypt(session.TransportKey,
                        Convert.FromBase64String(message.RootElement.GetProperty("ciphertext").GetString()),
                        Convert.FromBase64String(message.RootElement.GetProperty("nonce").GetString()));
                }
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is KeyNotFoundException ||
                                      e is InvalidOperationException || e is ArgumentNullException)
            {
            }

            if (plaintext == null)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("invalid transport nonce");
                return;
            }

            context.Request.Body = new MemoryStream(plaintext);
            context.Request.ContentLength = plaintext.Length;
            var responseBody = context.Response.Body;
            var buffer = new MemoryStream();
            context.Response.Body = buffer;
            try
            {
                await next(context);
            }
            finally
            {
                context.Response.Body = responseBody;
            }

            if (buffer.Length > 0)
            {
                var (ciphertext, nonce) = Tle.Encrypt(session.TransportKey, buffer.ToArray());
                var encrypted = Encoding.UTF8.GetBytes(new JsonObject
                {
                    ["ciphertext"] = Convert.ToBase64String(ciphertext), ["nonce"] = Convert.ToBase64String(nonce)
                }.ToJsonString());
                context.Response.Headers[TleHeader] = "1";
                context.Response.ContentType = "application/json";
                context.Response.ContentLength = encrypted.Length;
                await responseBody.WriteAsync(encrypted);
            }
        }

        /// <summary>Reads the body (JSON when it parses), checks the token when asked, and runs the
        /// handler under the state lock.</summary>
        private RequestDelegate Handle(bool authenticated, Func<Call, IResult> handler)
        {
            return async context =>
            {
                var session = SessionOf(context);
                IResult result;
                if (authenticated && session == null)
                {
                    result = Results.Unauthorized();
                }
                else
                {
                    var body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
                    JsonElement? json = null;
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(body))
                        {
                            using (var document = JsonDocument.Parse(body))
                            {
                                json = document.RootElement.Clone();
                            }
                        }
                    }
                    catch (JsonException)
                    {
                    }

                    lock (_lock)
                    {
                        result = handler(new Call(context, session, json, body));
                    }
                }

                await result.ExecuteAsync(context);
            };
        }

        private IResult CreateUser(Call c)
        {
            var email = Str(c.Json, "email");
            var credentials = ReadCredentials(c.Json);
            if (string.IsNullOrEmpty(email) || credentials == null)
            {
                return Results.BadRequest();
            }
            if (_accounts.ContainsKey(email.ToLowerInvariant()))
            {
                return Results.Conflict();
            }

            var account = new Account();
            SetCredentials(account, email, credentials.Value);
            _accounts[account.Email] = account;
            return Results.StatusCode(201);
        }

        private IResult UpdateUser(Call c)
        {
            var email = Str(c.Json, "email")?.ToLowerInvariant();
            var credentials = ReadCredentials(c.Json);
            if (string.IsNullOrEmpty(email) || credentials == null)
            {
                return Results.BadRequest();
            }
            if (email != c.Account.Email && _accounts.ContainsKey(email))
            {
                return Results.Conflict();
            }

            _accounts.Remove(c.Account.Email);
            SetCredentials(c.Account, email, credentials.Value);
            _accounts[email] = c.Account;
            c.Account.CredentialsVersion++;
            IssueToken(c.Context, c.Session);
            return Results.Ok();
        }

        private IResult LoginInitialise(Call c)
        {
            var email = Str(c.Json, "email");
            var a = Srp.ParseHex(Str(c.Json, "A"));
            if (string.IsNullOrEmpty(email) || a == null || a.Value % Srp.N == 0)
            {
                return Results.BadRequest();
            }
            if (!_accounts.TryGetValue(email.ToLowerInvariant(), out var account))
            {
                return Results.Unauthorized();
            }

            var deviceId = Str(c.Json, DeviceIdHeader);
            if (deviceId == null || !_devices.TryGetValue(deviceId, out var device) || device.Account != account)
            {
                device = new Device { Id = Guid.NewGuid().ToString(), Account = account };
                _devices[device.Id] = device;
            }

            var (b, serverB) = Srp.ServerChallenge(account.Verifier);
            _pendingLogins[device.Id] = new PendingLogin
            {
                Device = device, Identity = email, A = a.Value, b = b, B = serverB, Verifier = account.Verifier,
                SaltSrp = account.SaltSrp, CredentialsVersion = account.CredentialsVersion
            };
            return Json(new JsonObject
            {
                ["B"] = Srp.ToHex(serverB), ["salt_srp"] = account.SaltSrp, ["salt_slow_hash"] = account.SaltSlowHash,
                ["device_id"] = device.Id, ["work_factors"] = JsonNode.Parse(account.WorkFactors)
            });
        }

        /// <summary>One evidence per initialise: the pending login is dropped whether M1 holds or not.</summary>
        private IResult LoginEvidence(Call c)
        {
            if (!_pendingLogins.Remove(c.Context.Request.Headers[DeviceIdHeader].ToString(), out var pending))
            {
                return Results.Unauthorized();
            }

            var (key, m2) = Srp.VerifyClient(pending.Identity, Convert.FromHexString(pending.SaltSrp), pending.Verifier,
                pending.A, pending.b, pending.B, Str(c.Json, "m1"));
            if (key == null)
            {
                return Results.Unauthorized();
            }

            pending.Device.CredentialsVersionAtLogin = pending.CredentialsVersion;
            IssueToken(c.Context, new Session { Device = pending.Device, TransportKey = key });
            return Json(new JsonObject { ["m2"] = Convert.ToHexStringLower(m2) });
        }

        private IResult Batch(Call c)
        {
            if (c.Json?.ValueKind != JsonValueKind.Array)
            {
                return Results.BadRequest();
            }

            var responses = new JsonArray();
            foreach (var operation in c.Json.Value.EnumerateArray())
            {
                var route = Str(operation, "to");
                var body = Prop(operation, "body");
                var (status, item) = route switch
                {
                    "/vaultitem/batch" => GetItem(c.Account, Str(body, "uuid"), Str(body, "vaultUuid")),
                    "/vaultitem" => PostItem(c.Account, body),
                    "/vaultitem/delete" => DeleteItem(c.Account, Str(body, "uuid"), Str(body, "vaultUuid")),
                    "/vault" => PostVault(c.Account, body),
                    _ => (404, null)
                };
                var response = new JsonObject { ["id"] = Str(operation, "id"), ["status"] = status, ["from"] = route };
                if (item != null)
                {
                    response["body"] = item;
                }
                responses.Add(response);
            }

            return Json(responses);
        }

        private (int, JsonObject) GetItem(Account account, string uuid, string vaultUuid)
        {
            return HasVault(account, vaultUuid) && uuid != null && account.Items.TryGetValue(uuid, out var item) && item.VaultUuid == vaultUuid
                ? (200, item.ToJson())
                : (404, null);
        }

        /// <summary>
        /// Stores a new item version under a new server uuid. A previousUuid that names a live item
        /// retires it (it moves to the deleted list) and hands on its itemUuid. A vault is taken on
        /// with the first item posted to it; its name comes when the app posts the vault itself.
        /// </summary>
        private (int, JsonObject) PostItem(Account account, JsonElement? body)
        {
            if (body?.ValueKind != JsonValueKind.Object)
            {
                return (400, null);
            }
            var vaultUuid = Str(body, "vaultUuid");
            if (string.IsNullOrEmpty(vaultUuid))
            {
                return (404, null);
            }

            var previousUuid = NullIfEmpty(Str(body, "previousUuid"));
            StoredItem previous = null;
            if (previousUuid != null && account.Items.Remove(previousUuid, out previous))
            {
                account.Deleted.Add(previous);
            }

            var item = new StoredItem
            {
                Uuid = Guid.NewGuid().ToString(),
                VaultUuid = vaultUuid,
                ItemUuid = NullIfEmpty(Str(body, "itemUuid")) ?? previous?.ItemUuid ?? Guid.NewGuid().ToString(),
                PreviousUuid = previousUuid,
                KeyGenerator = Str(body, "keyGenerator"),
                DateSynced = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Metadata = Str(body, "metadata"),
                Content = NullIfEmpty(Str(body, "encryptedContent"))
            };
            account.Items[item.Uuid] = item;
            account.Vaults[vaultUuid] = item.DateSynced;
            return (201, item.ToJson());
        }

        /// <summary>A vault the app made, under the uuid and name it gave it.</summary>
        private (int, JsonObject) PostVault(Account account, JsonElement? body)
        {
            var uuid = Str(body, "uuid");
            if (string.IsNullOrEmpty(uuid))
            {
                return (400, null);
            }

            account.VaultNames[uuid] = Str(body, "name");
            account.Vaults[uuid] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return (201, null);
        }

        /// <summary>Deleting a uuid the vault doesn't hold (never synced, or gone already) succeeds.</summary>
        private (int, JsonObject) DeleteItem(Account account, string uuid, string vaultUuid)
        {
            if (!HasVault(account, vaultUuid) || uuid == null)
            {
                return (404, null);
            }

            if (account.Items.Remove(uuid, out var item))
            {
                account.Deleted.Add(item);
                account.Vaults[vaultUuid] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
            return (200, null);
        }

        private IResult UpdateAchievement(Call c, Action<AchievementState> update)
        {
            var id = c.Query("id");
            if (string.IsNullOrEmpty(id))
            {
                return Results.BadRequest();
            }
            if (!c.Account.Achievements.TryGetValue(id, out var state))
            {
                c.Account.Achievements[id] = state = new AchievementState();
            }
            update(state);
            return Results.Ok();
        }

        private IResult Keep(string path, string body)
        {
            if (!_messages.TryGetValue(path, out var kept))
            {
                _messages[path] = kept = new Queue<string>();
            }
            kept.Enqueue(body);
            while (kept.Count > KeptMessages)
            {
                kept.Dequeue();
            }
            return Results.Ok();
        }

        private Session SessionOf(HttpContext context)
        {
            var token = context.Request.Headers[CookieHeader].ToString();
            lock (_lock)
            {
                return token.Length > 0 && _sessions.TryGetValue(token, out var session) ? session : null;
            }
        }

        /// <summary>A fresh token for the session, in set-obroria-cookie. Earlier tokens of the
        /// session stay valid until logout.</summary>
        private void IssueToken(HttpContext context, Session session)
        {
            var token = NewId();
            _sessions[token] = session;
            context.Response.Headers[SetCookieHeader] = token;
        }

        private static JsonElement? ReadCredentials(JsonElement? json)
        {
            var srp = Prop(json, "srp_parameters");
            var saltSrp = Str(srp, "salt_srp");
            var valid = srp?.ValueKind == JsonValueKind.Object && Prop(json, "keypair")?.ValueKind == JsonValueKind.Object &&
                        Srp.ParseHex(Str(srp, "verifier")) != null && saltSrp != null && saltSrp.Length % 2 == 0 &&
                        Srp.ParseHex(saltSrp) != null;
            return valid ? json : null;
        }

        private static void SetCredentials(Account account, string email, JsonElement json)
        {
            var srp = Prop(json, "srp_parameters");
            account.Email = email.ToLowerInvariant();
            account.Verifier = Srp.ParseHex(Str(srp, "verifier")).Value;
            account.SaltSrp = Str(srp, "salt_srp");
            account.SaltSlowHash = Str(srp, "salt_slow_hash");
            account.WorkFactors = Prop(srp, "work_factors")?.GetRawText() ?? "null";
            account.KeyPair = Prop(json, "keypair").Value.GetRawText();
        }

        private static IResult Answer((int status, JsonObject item) answer)
        {
            return answer.item != null ? Json(answer.item, answer.status) : Results.StatusCode(answer.status);
        }

        private static IResult Json(JsonNode node, int status = 200)
        {
            return Results.Content(node.ToJsonString(), "application/json", Encoding.UTF8, status);
        }

        private static JsonElement? Prop(JsonElement? json, string name)
        {
            return json?.ValueKind == JsonValueKind.Object && json.Value.TryGetProperty(name, out var value) ? value : (JsonElement?) null;
        }

        private static string Str(JsonElement? json, string name)
        {
            var value = Prop(json, name);
            return value?.ValueKind == JsonValueKind.String ? value.Value.GetString() : null;
        }

        private static bool HasVault(Account account, string vaultUuid) => vaultUuid != null && account.Vaults.ContainsKey(vaultUuid);

        private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

        private static string NewId() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));

        private sealed record Call(HttpContext Context, Session Session, JsonElement? Json, string Body)
        {
            public Account Account => Session?.Device.Account;

            public string Query(string name) => Context.Request.Query[name].ToString();
        }

        private sealed class Account
        {
            public string Email;
            public BigInteger Verifier;
            public string SaltSrp;
            public string SaltSlowHash;
            public string WorkFactors;
            public string KeyPair;
            public int CredentialsVersion;
            // Each account has one group, holding the vaults its clients posted: vault uuid to its
            // last change, and to its name.
            public readonly string GroupUuid = Guid.NewGuid().ToString();
            public readonly Dictionary<string, long?> Vaults = new Dictionary<string, long?>();
            public readonly Dictionary<string, string> VaultNames = new Dictionary<string, string>();
            public readonly Dictionary<string, StoredItem> Items = new Dictionary<string, StoredItem>();
            public readonly List<StoredItem> Deleted = new List<StoredItem>();
            public readonly Dictionary<string, AchievementState> Achievements = AchievementIds.ToDictionary(id => id, id => new AchievementState());
        }

        private sealed class Device
        {
            public string Id;
            public Account Account;
            public int CredentialsVersionAtLogin;
        }

        private sealed class Session
        {
            public Device Device;
            public byte[] TransportKey;
        }

        private sealed class PendingLogin
        {
            public Device Device;
            public string Identity;
            public BigInteger A, b, B, Verifier;
            public string SaltSrp;
            public int CredentialsVersion;
        }

        private sealed class AchievementState
        {
            public bool Completed, Seen;
            public DateTime? Timestamp;
        }

        private sealed class StoredItem
        {
            public string Uuid, VaultUuid, ItemUuid, PreviousUuid, KeyGenerator, Metadata, Content;
            public long DateSynced;

            public JsonObject ToJson()
            {
                var json = new JsonObject
                {
                    ["uuid"] = Uuid, ["vaultUuid"] = VaultUuid, ["itemUuid"] = ItemUuid, ["keyGenerator"] = KeyGenerator,
                    ["dateSynced"] = DateSynced, ["metadata"] = Metadata
                };
                if (PreviousUuid != null)
                {
                    json["previousUuid"] = PreviousUuid;
                }
                if (Content != null)
                {
                    json["encryptedContent"] = Content;
                }
                return json;
            }
        }
    }
}
