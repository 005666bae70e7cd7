using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroRia.App.Events;
using ObroRia.App.WebExtension;
using ObroRia.Common;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services;
using ObroRia.Tests.App;
using ObroRia.ViewModels.Extension;
using WebSocketSharp.Server;
using Xunit;

namespace System.Windows
{
    /// <summary>Test stand-in for WPF's Point, which does not exist on Linux.</summary>
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    /// <summary>Test stand-in for WPF's Rect.</summary>
    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }
}

namespace ObroRia.App
{
    /// <summary>
    /// Test stand-in for the WPF App class: the members the extension server calls, each
    /// recorded instead of opening a window.
    /// </summary>
    public class App
    {
        public static App Current { get; private set; }
        public BlockingCollection<(string Name, object[] Args)> Calls { get; } = new BlockingCollection<(string, object[])>();
        public Action UnlockActionQueued { get; set; }
        public Action DismissActionQueued { get; set; }

        public App() { Current = this; }

        public (string Name, object[] Args) NextCall()
        {
            Assert.True(Calls.TryTake(out var call, TimeSpan.FromSeconds(10)), "no window was opened");
            return call;
        }

        public void ShowAchievements() => Calls.Add((nameof(ShowAchievements), new object[0]));
        internal void ActivateThickClientWindow() => Calls.Add((nameof(ActivateThickClientWindow), new object[0]));
        internal void ShowExtensionUI(System.Windows.Point mouse, string query) => Calls.Add((nameof(ShowExtensionUI), new object[] { mouse, query }));
        internal void ShowExtensionUI(System.Windows.Rect windowDimensions, double topBar, System.Windows.Point mouse, string query, string browser) =>
            Calls.Add((nameof(ShowExtensionUI), new object[] { windowDimensions, topBar, mouse, query, browser }));
        internal void ShowWidgetUI(System.Windows.Point mouse, string query, VaultItemType type) => Calls.Add((nameof(ShowWidgetUI), new object[] { mouse, query, type }));
        internal void ShowNewLoginItemPopup(LoginItem newItem) => Calls.Add((nameof(ShowNewLoginItemPopup), new object[] { newItem }));
        internal void ShowUpdateLoginItemPopup(List<LoginItem> oldItems, LoginItem newItem) => Calls.Add((nameof(ShowUpdateLoginItemPopup), new object[] { oldItems, newItem }));
    }
}

namespace ObroRia.Tests
{
    /// <summary>
    /// The browser-extension server, through the app's own services against
    /// stubs/ApiServer (OBRORIA_API_ROOT); only the App class is a stand-in. The server speaks
    /// TLS 1.1, which ObroRia.Tests.runsettings lets OpenSSL use.
    /// </summary>
    public class ExtensionServerTests : IDisposable
    {
        private sealed class ServerFactAttribute : FactAttribute
        {
            public ServerFactAttribute()
            {
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("OBRORIA_API_ROOT")))
                {
                    Skip = "needs the API server stand-in (stubs/ApiServer) at OBRORIA_API_ROOT";
                }
            }
        }

        /// <summary>
        /// The browser extension's side: TLS with its client certificate, carried as base64 text
        /// frames over the websocket, with the server's framing of messages.
        /// </summary>
        private sealed class Extension : Stream
        {
            private readonly ClientWebSocket _socket = new ClientWebSocket();
            private byte[] _received = new byte[0];
            private int _offset;
            private string _text = "";
            public SslStream Tls { get; private set; }
            public X509Certificate ServerCertificate { get; private set; }

            public static async Task<Extension> ConnectAsync(int port, X509Certificate2 certificate, SemaphoreSlim proxyOpened)
            {
                var extension = new Extension();
                await extension._socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
                // websocket-sharp passes a frame that comes while the proxy's OnOpen runs to
                // Action.BeginInvoke, which .NET (unlike .NET Framework) lacks: TLS waits for it.
                Assert.True(await proxyOpened.WaitAsync(TimeSpan.FromSeconds(10)));
                await Task.Delay(100);
                extension.Tls = new SslStream(extension, false, (s, c, chain, errors) => (extension.ServerCertificate = c) != null);
#pragma warning disable SYSLIB0039 // the app's server speaks TLS 1.1
                await extension.Tls.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
                {
                    TargetHost = "localhost",
                    ClientCertificates = new X509CertificateCollection { certificate },
                    EnabledSslProtocols = SslProtocols.Tls11
                });
#pragma warning restore SYSLIB0039
                return extension;
            }

            public void Send(string json) => Tls.Write(Encoding.UTF8.GetBytes($"content-length:{json.Length}\n{json}"));

            public JObject Receive()
            {
                var frame = new Regex(@"^/\[\{\+\{""Content-Length"":(\d+)\}\+\}\]/");
                var buffer = new byte[16384];
                while (true)
                {
                    var match = frame.Match(_text);
                    if (match.Success && _text.Length >= match.Length + int.Parse(match.Groups[1].Value))
                    {
                        var message = _text.Substring(match.Length, int.Parse(match.Groups[1].Value));
                        _text = _text.Substring(match.Length + message.Length);
                        return JObject.Parse(message);
                    }
                    var task = Tls.ReadAsync(buffer, 0, buffer.Length);
                    Assert.True(task.Wait(TimeSpan.FromSeconds(10)), "no message from the app");
                    _text += Encoding.UTF8.GetString(buffer, 0, task.Result);
                }
            }

            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count).GetAwaiter().GetResult();

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                if (_offset == _received.Length)
                {
                    if (_socket.State != WebSocketState.Open)
                    {
                        return 0;
                    }
                    var text = new StringBuilder();
                    var frame = new byte[16384];
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _socket.ReceiveAsync(new ArraySegment<byte>(frame), cancellationToken);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            return 0;
                        }
                        text.Append(Encoding.ASCII.GetString(frame, 0, result.Count));
                    } while (!result.EndOfMessage);
                    _received = Convert.FromBase64String(text.ToString());
                    _offset = 0;
                }
                int n = Math.Min(count, _received.Length - _offset);
                Array.Copy(_received, _offset, buffer, offset, n);
                _offset += n;
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count) => WriteAsync(buffer, offset, count).GetAwaiter().GetResult();

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
                _socket.SendAsync(new ArraySegment<byte>(Encoding.ASCII.GetBytes(Convert.ToBase64String(buffer, offset, count))), WebSocketMessageType.Text, true, cancellationToken);

            protected override void Dispose(bool disposing)
            {
                _socket.Dispose();
                base.Dispose(disposing);
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        private const string Password = "extension password 1";
        private readonly ObroRia.App.App _app = new ObroRia.App.App();
        private Device _device;
        private ServiceCatalogueBase _services;
        private ExtensionCommandBuilder _commandBuilder;
        private ExtensionController _controller;
        private SslServer _server;
        private WebSocketServer _websocketServer;
        private readonly SemaphoreSlim _proxyOpened = new SemaphoreSlim(0);

        public void Dispose()
        {
            _websocketServer?.Stop();
            _server?.Dispose();
            if (_device != null)
            {
                WaitForSyncAsync().GetAwaiter().GetResult();
                _device.Dispose();
            }
        }

        /// <summary>
        /// An unlock or a new item starts a sync, which fails hard if the vault closes under it:
        /// the vault is locked or closed only once it is done.
        /// </summary>
        private async Task WaitForSyncAsync()
        {
            while ((await _services.SyncService.SyncWithServerAsync()).Error?.Type == ErrorType.AlreadySyncing)
            {
                await Task.Delay(50);
            }
        }

        private static void Ok(Result result) => Assert.True(result.IsSuccess, result.Error?.ToString());

        private static DisposableString Pass(string text) => new DisposableString(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// A new account with its vault unlocked, and the controller as App.Application_Startup
        /// makes it.
        /// </summary>
        private async Task StartAppAsync()
        {
            _device = new Device();
            _services = _device.Services;
            var email = Device.NewEmail();
            Ok(await _services.AuthenticationService.CreateAccountAsync(email, Pass(Password)));
            Ok(await _services.AuthenticationService.LoginAsync(email, Pass(Password), null, false));
            Ok(_services.VaultService.UnlockVault(Pass(Password)));
            Ok(_services.VaultService.CreateVault("Default"));
            _commandBuilder = new ExtensionCommandBuilder(_services.VaultItemService);
            _controller = new ExtensionController(_app, _commandBuilder, _services.VaultItemService, _services.VaultService,
                _services.SearchService, _services.ApiClientService, _services.LoggerService);
        }

        /// <summary>
        /// Starts the server as App does, and a websocket proxy to it as SslServer adds one; the
        /// proxy's check of the browser's Windows code signature lets every caller through.
        /// </summary>
        private int StartServer()
        {
            _server = new SslServer(_controller, _services.CertificateService, _services.EncryptionService, _services.ApiClientService,
                _services.DiagnosticService, _services.VaultService, _services.LoggerService);
            _server.Start();

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _websocketServer = new WebSocketServer(IPAddress.Loopback, port);
            // 8735 is SslServer's proxy port.
            _websocketServer.AddWebSocketService("/", () => new WebsocketProxy(IPAddress.Loopback, 8735, (proxyPort, websocketPort) => _proxyOpened.Release(), p => true, _services.LoggerService));
            _websocketServer.Start();
            return port;
        }

        private static X509Certificate2 NewBrowserCertificate()
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=extension", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
            }
        }

        private static string Pem(X509Certificate certificate) =>
            X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()).ExportCertificatePem() + "\n";

        /// <summary>The server closes a connection it refuses, during the handshake or right after it.</summary>
        private async Task<bool> IsRefusedAsync(int port, X509Certificate2 certificate)
        {
            try
            {
                using (var extension = await Extension.ConnectAsync(port, certificate, _proxyOpened))
                {
                    var read = extension.Tls.ReadAsync(new byte[1], 0, 1);
                    return await Task.WhenAny(read, Task.Delay(TimeSpan.FromSeconds(10))) == read && read.Result == 0;
                }
            }
            catch (Exception e) when (e is IOException || e is AuthenticationException || e is WebSocketException)
            {
                return true;
            }
        }

        // An unknown browser is refused and shows a code that the extension works out from
        // the two certificates; once accepted it connects, and its commands reach the save popup,
        // the widget (search and fill) and the update popup.
        [ServerFact]
        public async Task ExtensionPairsWithACodeThenSavesFillsAndUpdatesLogins()
        {
            await StartAppAsync();
            int port = StartServer();
            var pairRequests = new BlockingCollection<UnregisteredWebsocketRequestEventArgs>();
            var connected = new BlockingCollection<string>();
            _server.UnregisteredWebsocketRequest += (s, e) => pairRequests.Add(e);
            _server.WebsocketConnected += (s, e) => connected.Add(e.Browser);
            var browserCertificate = NewBrowserCertificate();

            // Pairing: the server closes the first connection, and the app shows a code for the
            // user to compare with the extension's; accepting registers the server with the API.
            Assert.True(await IsRefusedAsync(port, browserCertificate));
            Assert.True(pairRequests.TryTake(out var pairRequest, TimeSpan.FromSeconds(10)));
            Assert.False(_server.Connected);
            _server.AcceptBrowser(pairRequest.BrowserCertificate, pairRequest.ServerCertificate);
            Assert.True(SpinWait.SpinUntil(() => _services.CertificateService.HasValidatedBrowserCertificate(pairRequest.BrowserCertificate), TimeSpan.FromSeconds(10)));

            using (var extension = await Extension.ConnectAsync(port, browserCertificate, _proxyOpened))
            {
                Assert.True(connected.TryTake(out _, TimeSpan.FromSeconds(10)));
                // The code: the first six base64 characters of SHA-256 of the PEM of the
                // certificate the server showed and of the extension's own, upper-cased.
                using (var sha = SHA256.Create())
                {
                    var pems = Encoding.UTF8.GetBytes(Pem(extension.ServerCertificate) + Pem(browserCertificate));
                    Assert.Equal(Convert.ToBase64String(sha.ComputeHash(pems)).Substring(0, 6).ToUpper(), pairRequest.VerificationToken);
                }

                extension.Send("{\"command\":\"getAppStatus\",\"requestId\":\"1\"}");
                Assert.Equal("{\"result\":{\"paired\":true,\"locked\":false},\"requestId\":\"1\"}", extension.Receive().ToString(Formatting.None));

                // A login submitted on a site the vault doesn't know is offered for saving.
                extension.Send("{\"command\":\"updateVaultItem\",\"param\":{\"metadata\":{\"website\":\"https://shop.example\",\"username\":\"alice\"},\"content\":{\"password\":\"s3cret\"}}}");
                var save = _app.NextCall();
                Assert.Equal(nameof(ObroRia.App.App.ShowNewLoginItemPopup), save.Name);
                new RememberLoginViewModel(_services.VaultService, _services.VaultItemService, _services.FaviconService) { LoginItem = (LoginItem)save.Args[0] }
                    .RememberCommand.Execute(null);

                // A click in a login field opens the widget on the page; picking the login it
                // finds there fills it, as App does with the widget's fill message.
                extension.Send("{\"command\":\"fieldClicked\",\"param\":{\"query\":\"https://shop.example/login\",\"x\":300,\"y\":200,\"type\":\"login\"}}");
                var widget = _app.NextCall();
                Assert.Equal(nameof(ObroRia.App.App.ShowWidgetUI), widget.Name);
                Assert.Equal((300d, 200d), (((System.Windows.Point)widget.Args[0]).X, ((System.Windows.Point)widget.Args[0]).Y));
                var saved = (LoginItem)Assert.Single(_services.SearchService.Search((string)widget.Args[1], (VaultItemType)widget.Args[2]).Value).Item;
                _server.Send(_commandBuilder.CreateFillLoginItemCommand(new DecryptedLoginItem(saved, _services.VaultItemService.DecryptLoginItem(saved)), "https://shop.example/login", null));
                var fill = extension.Receive()["result"];
                Assert.Equal(("fillVaultItem", "alice", "s3cret", "https://shop.example/login"),
                    ((string)fill["command"], (string)fill["param"]["metadata"]["username"], (string)fill["param"]["content"]["password"], (string)fill["param"]["queryMatch"]));

                // A new password for that login is offered as an update of it.
                extension.Send("{\"command\":\"updateVaultItem\",\"param\":{\"metadata\":{\"website\":\"https://shop.example\",\"username\":\"Alice\"},\"content\":{\"password\":\"changed\"}}}");
                var update = _app.NextCall();
                Assert.Equal(nameof(ObroRia.App.App.ShowUpdateLoginItemPopup), update.Name);
                var old = Assert.Single((List<LoginItem>)update.Args[0]);
                Assert.Equal(("alice", "s3cret"), (old.LoginMetadata.Username, _services.VaultItemService.DecryptLoginItem(old).Password));
                Assert.Equal("changed", _services.VaultItemService.DecryptLoginItem((LoginItem)update.Args[1]).Password);
            }
        }

        // With the vault locked the popup asks for the master password first: closing it
        // answers that the request was dismissed, unlocking opens the widget asked for; unlocked,
        // the login token is sent at once.
        [ServerFact]
        public async Task LockedVaultHoldsTheRequestUntilUnlocked()
        {
            await StartAppAsync();
            var vault = _services.VaultService;
            var replies = new BlockingCollection<string>();
            await WaitForSyncAsync();
            Ok(vault.LockVault());

            _controller.HandleMessage("{\"command\":\"getLoginToken\",\"requestId\":\"7\"}", replies.Add);
            Assert.Equal(nameof(ObroRia.App.App.ShowExtensionUI), _app.NextCall().Name);
            _app.DismissActionQueued();
            Assert.True(replies.TryTake(out var dismissed, TimeSpan.FromSeconds(10)));
            Assert.Equal("{\"result\":{\"error\":\"dismissed\"},\"requestId\":\"7\"}", dismissed);

            _controller.HandleMessage("{\"command\":\"fieldClicked\",\"param\":{\"query\":\"https://shop.example\",\"x\":5,\"y\":6}}", replies.Add);
            Assert.Equal(nameof(ObroRia.App.App.ShowExtensionUI), _app.NextCall().Name);
            Ok(vault.UnlockVault(Pass(Password)));
            _app.UnlockActionQueued();
            var widget = _app.NextCall();
            Assert.Equal((nameof(ObroRia.App.App.ShowWidgetUI), "https://shop.example", VaultItemType.LoginItem), (widget.Name, (string)widget.Args[1], (VaultItemType)widget.Args[2]));

            _controller.HandleMessage("{\"command\":\"getLoginToken\",\"requestId\":\"8\"}", replies.Add);
            Assert.True(replies.TryTake(out var reply, TimeSpan.FromSeconds(10)));
            var token = JObject.Parse(reply);
            Assert.Equal("8", (string)token["requestId"]);
            Assert.False(string.IsNullOrEmpty((string)token["result"]["token"]), reply);
        }
    }
}
