/*
 * Bridges the app and browser extensions over a loopback TLS link. A websocket server on
 * WEBSOCKET_PORT hosts a "/launch" service and, once started, a proxy service on "/" that forwards
 * to a raw TCP socket on PROXY_PORT. Each connection accepted there is wrapped in an SslStream,
 * authenticated with the app's server certificate and a required client certificate, then read in
 * a loop of length-prefixed messages handed to ExtensionController. Three lookups link each TLS
 * connection to a browser name: SslConnections keyed by remote port, ProxyMapping, and Browsers.
 * Outgoing messages sent with no connection are queued and flushed when an extension reports
 * ready. Start must run before connections are accepted, and Stop or Dispose tears everything
 * down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObroRia.App.Events;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Encryption;
using ObroRia.Models.Network;
using ObroRia.Services.Interfaces;
using WebSocketSharp.Server;

namespace ObroRia.App.WebExtension {
    /// <summary>
    /// Owns a shared websocket server, a proxy listening socket and a set of live TLS streams, all
    /// touched from several background tasks under locks on the collections themselves.
    /// </summary>
    class SslServer : IDisposable {
        public static readonly int WEBSOCKET_PORT = 8734;
        private static readonly int PROXY_PORT = 8735;
        private static readonly string WEBSOCKET_SERVICE_PATH = "/";
        private static readonly string CONTENT_LENGTH_HEADER = "content-length:";

        private bool _disposed = false;

        private static string BrowserExtensionDownloadUrl => "https://www.vault-downloads.example/download/browsers";

        private ICertificateService CertificateService { get; }
        private IEncryptionService EncryptionService { get; }
        private IApiClientService ApiService { get; }
        private IDiagnosticService DiagnosticService { get; }
        private IVaultService VaultService { get; }
        private ILoggerService Logger { get; }

        /// <summary>
        /// Remote port of the accepted proxy socket, as a string, mapped to its TLS stream; locked
        /// for every access.
        /// </summary>
        private Dictionary<string, SslStream> SslConnections { get; set; }
        /// <summary>
        /// Lets CloseConnection cancel the pending read of the task that serves a given stream.
        /// </summary>
        private Dictionary<SslStream, CancellationTokenSource> CancellationTokenSources { get; set; }
        /// <summary>
        /// Connection that last reported an extension or field click; the public Send prefers it.
        /// </summary>
        private string LastUsedConnectionId { get; set; }
        /// <summary>
        /// Proxy-side remote port mapped to the websocket client port, filled by the WebsocketProxy
        /// callback.
        /// </summary>
        private Dictionary<int, int> ProxyMapping { get; set; }
        /// <summary>
        /// Websocket client port mapped to the browser name found during the code signature check.
        /// </summary>
        private Dictionary<int, string> Browsers { get; set; }
        private Socket ProxySocket { get; set; }
        private CancellationTokenSource ProxySocketCts { get; set; }
        private WebSocketServer WebsocketSharpServer { get; set; }
        private X509Certificate2 ServerCertificate { get; set; }
        private ExtensionController WebsocketController { get; set; }
        /// <summary>
        /// Messages sent while no extension was connected, each with the time it was queued so
        /// stale ones can be dropped.
        /// </summary>
        private Queue<(string message, DateTime date)> SendQueue { get; set; }

        public event EventHandler<UnregisteredWebsocketRequestEventArgs> UnregisteredWebsocketRequest;
        public event EventHandler<WebsocketConnectedEventArgs> WebsocketConnected;

        public bool Started { get; private set; }
        /// <summary>
        /// True only after Start succeeded and at least one TLS stream is registered, even one
        /// still in its handshake.
        /// </summary>
        public bool Connected => Started && SslConnections.Count > 0;

        public SslServer(ExtensionController websocketController,
                         ICertificateService certificateService,
                         IEncryptionService encryptionService,
                         IApiClientService apiService,
                         IDiagnosticService diagnosticService,
                         IVaultService vaultService,
                         ILoggerService logger) {
            WebsocketController = websocketController;
            CertificateService = certificateService;
            EncryptionService = encryptionService;
            ApiService = apiService;
            DiagnosticService = diagnosticService;
            VaultService = vaultService;
            Logger = logger;
            Started = false;
            SslConnections = new Dictionary<string, SslStream>();
            CancellationTokenSources = new Dictionary<SslStream, CancellationTokenSource>();
            ProxyMapping = new Dictionary<int, int>();
            Browsers = new Dictionary<int, string>();
            SendQueue = new Queue<(string, DateTime)>();

            // Queued messages are dropped when the vault locks, so nothing queued before locking
            // is delivered afterwards.
            VaultService.VaultLocked += VaultService_VaultLocked;

            // The server is bound to loopback only, and the "/launch" service is running from
            // construction onward, before Start is called.
            WebsocketSharpServer = new WebSocketServer(IPAddress.Loopback, WEBSOCKET_PORT);
            WebsocketSharpServer.AddWebSocketService<WebsocketLaunchService>("/launch", () => new WebsocketLaunchService(logger));
            try {
                WebsocketSharpServer.Start();
            } catch (SocketException exception) {
                Logger.Log(exception);
                // A port clash is logged and tracked rather than thrown, so construction still
                // succeeds.
                TrackEvent(ClientEvent.WebsocketPortError, $"port {WEBSOCKET_PORT} {exception.ToString()}");
            }
        }

        private void VaultService_VaultLocked(object sender, EventArgs e) {
            lock (SendQueue) {
                SendQueue.Clear();
            }
        }

        private void Log(string message) {
            Logger.Log("SslServer: " + message);
        }

        /// <summary>
        /// Picks the authenticated tracking call only while the vault is unlocked and falls back to
        /// the unauthenticated one otherwise.
        /// </summary>
        private void TrackEvent(string eventName, string body = null) {
            if (VaultService.GetVaultStatus() == VaultStatus.Unlocked) {
                DiagnosticService.TrackEvent(eventName, body);
            } else {
                DiagnosticService.TrackEventUnauthenticated(eventName, body);
            }
        }

        /// <summary>
        /// Drops the cached certificate so the next handshake rebuilds it from CertificateService.
        /// </summary>
        public void ClearServerCertificate() {
            ServerCertificate?.Dispose();
            ServerCertificate = null;
        }

        public void Start() {
            Log("Starting SslServer");
            // A repeated Start is a no-op; if a step below fails, Started stays false and a later
            // Start tries again.
            if (Started) {
                return;
            }

            try {
                StartWebsocketService();
            } catch (SocketException exception) {
                Logger.Log(exception);
                TrackEvent(ClientEvent.WebsocketPortError, $"port {WEBSOCKET_PORT} {exception.ToString()}");
                return;
            }

            ProxySocket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try {
                ProxySocket.Bind(new IPEndPoint(IPAddress.Loopback, PROXY_PORT));
                // Backlog of two pending connections; further attempts can be refused while the
                // accept loop is busy.
                ProxySocket.Listen(2);
            } catch (SocketException exception) {
                Logger.Log(exception);
                TrackEvent(ClientEvent.ProxyPortError, $"port {PROXY_PORT} {exception.ToString()}");
                return;
            }

            // Started is set before the accept loop begins, so Connected can turn true as soon as
            // a stream is registered.
            Started = true;
            ListenForConnections();
        }

        public void Stop() {
            Log("Stopping SslServer");
            if (!Started) {
                return;
            }

            // Port and browser lookups are cleared because port numbers are reused by new
            // connections after a restart.
            LastUsedConnectionId = null;
            ProxyMapping.Clear();
            Browsers.Clear();

            try {
                // Shutting down and closing the socket makes the blocking Accept in
                // ListenForConnections throw, which ends that loop.
                ProxySocket.Shutdown(SocketShutdown.Both);
            } catch (SocketException) {
                // No worries, I'll just close it then
            }
            ProxySocket.Close();
            ProxySocket = null;


            lock (SslConnections) {
                // Keys are copied with ToList because CloseConnection removes entries from the
                // same dictionary while it is enumerated.
                foreach (string connectionId in SslConnections.Keys.ToList()) {
                    CloseConnection(connectionId);
                }
            }

            StopWebsocketService();

            Started = false;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (_disposed) {
                return;
            }

            if (disposing) {
                // Stop only removes the proxy service, so the websocket server itself is stopped
                // here as well.
                Stop();
                WebsocketSharpServer.Stop();
                ClearServerCertificate();
            }
            _disposed = true;
        }

        /// <summary>
        /// Runs in the background: the browser certificate is added to the store only after the
        /// backend accepts the hash of the server certificate, and failure leaves the store
        /// unchanged.
        /// </summary>
        public void AcceptBrowser(BrowserCertificate browserCertificate, ServerCertificate serverCertificate) {
            Task.Run(async () => {
                Result result = await ApiService.RegisterBrowserAsync(CertificateService.HashServerCertificate(serverCertificate));
                if (result.IsSuccess) {
                    Log($"Registered browser {browserCertificate.BrowserName} with backend, adding to certificate store");
                    CertificateService.AddBrowserCertificate(browserCertificate);
                }              
            });
        }

        public void DenyBrowser(BrowserCertificate browserCertificate) {
        }

        /// <summary>
        /// With no validated browser certificate the download page is opened; otherwise each
        /// non-empty browser name is started in turn until one launches.
        /// </summary>
        private void LaunchExtensionBrowser() {
            List<BrowserCertificate> browserCertificates = CertificateService.GetValidatedBrowserCertificates();
            if (browserCertificates.Count == 0) {
                try {
                    Process.Start(BrowserExtensionDownloadUrl);
                } catch (Win32Exception exception) {
                    Logger.Log(exception);
                }
            } else {
                foreach (BrowserCertificate bc in browserCertificates) {
                    if (!String.IsNullOrEmpty(bc.BrowserName)) {
                        try {
                            Process.Start(bc.BrowserName);
                            return;
                        } catch (Win32Exception exception) {
                            Logger.Log(exception);
                        }
                    }
                }
            }
        }

        private void Send(string message, string connectionId) {
            SslStream stream = null;
            lock (SslConnections) {
                // A null or unknown id means that connection has already closed, so the message is
                // dropped silently.
                if (connectionId == null || !SslConnections.TryGetValue(connectionId, out stream)) {
                    return;
                }
            }
            Send(message, stream);
        }

        private void Send(string message, Stream stream) {
            // Each message is prefixed by a fixed marker holding its length in characters,
            // followed directly by the message text.
            string envelope = $"/[{{+{{\"Content-Length\":{message.Length}}}+}}]/{message}";
            byte[] envelopeBytes = Encoding.UTF8.GetBytes(envelope);
            // Locking on the stream keeps writes from different threads to the same connection
            // from interleaving.
            lock (stream) {
                try {
                    stream.Write(envelopeBytes, 0, envelopeBytes.Length);
                } catch (Exception exception) when (exception is ObjectDisposedException || exception is IOException || exception is InvalidOperationException) {
                    // The connection was closed while we were trying to write to it
                    Logger.Log(exception);
                }
            }
        }

        public void Send(string message) {
            // When nothing is connected the message is queued and a browser is launched, so the
            // extension can send Ready and trigger FlushSendQueue.
            if (!Connected) {
                lock (SendQueue) {
                    SendQueue.Enqueue((message, DateTime.Now));
                }
                LaunchExtensionBrowser();
                return;
            }

            SslStream stream;
            lock (SslConnections) {
                // A connection that was closed after its last click is skipped, and the first
                // registered stream is used instead.
                if (LastUsedConnectionId != null && SslConnections.ContainsKey(LastUsedConnectionId)) {
                    stream = SslConnections[LastUsedConnectionId];
                } else {
                    // Sending messages via one random stream is solely done for compatibility reasons
                    // with the websockets implementation while it is still supported: a message is sent
                    // from the app to an unknown browser extension, and the one that is active then handles it...
                    stream = SslConnections.Values.First();
                }
            }
            Send(message, stream);
        }

        /// <summary>
        /// Called by WebsocketProxy so that a later TLS connection, identified by its proxy-side
        /// port, can be traced back to its websocket client port.
        /// </summary>
        private void OnProxyConnect(int remoteProxyPort, int remoteWebsocketPort) {
            ProxyMapping[remoteProxyPort] = remoteWebsocketPort;
        }

        private void StartWebsocketService() {
            Log("Starting websocket service");
            if (!WebsocketSharpServer.IsListening) {
                WebsocketSharpServer.Start();
            }

            // The service host is added only once, so a Start after Stop registers it again
            // without duplicating it.
            if (!WebsocketSharpServer.WebSocketServices.TryGetServiceHost(WEBSOCKET_SERVICE_PATH, out _)) {
                WebsocketSharpServer.AddWebSocketService<WebsocketProxy>(WEBSOCKET_SERVICE_PATH, () => new WebsocketProxy(IPAddress.Loopback, PROXY_PORT, OnProxyConnect, VerifyCodeSignature, Logger));
            }
        }

        private void StopWebsocketService() {
            Log("Stopping websocket service");
            WebsocketSharpServer.RemoveWebSocketService(WEBSOCKET_SERVICE_PATH);
        }

        /// <summary>
        /// Passed to WebsocketProxy as its code signature check; the browser name is recorded under
        /// the port even when the check fails.
        /// </summary>
        private bool VerifyCodeSignature(int port) {
            try {
                bool result = CodeSignatureVerifier.VerifyClientSignature(port, out X509Certificate cert, out string browserName);
                if (!String.IsNullOrEmpty(browserName)) {
                    Browsers[port] = browserName;
                }

                Logger.Log($"Connection attempt from {browserName ?? "unknown browser"} on port {port}");
                if (!result) {
                    // On failure the client certificate is tracked as PEM text, or a placeholder
                    // sentence when none could be read.
                    string certPem = (cert == null) ? "Couldn't retrieve client certificate" : ConvertToPemCertificate(cert);
                    TrackEvent(ClientEvent.BrowserCodesignFailed, certPem);
                    Logger.Log($"Browser code signing check failed: \r\n{certPem}", LogLevel.Debug);
                }

                return result;
            } catch (InvalidOperationException e) {
                Logger.Log("Browser code signing check failed", LogLevel.Debug);
                Logger.Log(e);
                TrackEvent(ClientEvent.BrowserCodesignFailed, e.ToString());
                return false;
            }
        }

        private void ListenForConnections() {
            // A new token source per Start; the loop actually ends when Accept throws after Stop
            // closes the socket.
            ProxySocketCts = new CancellationTokenSource();
            Task.Factory.StartNew(() => {
                CancellationToken cancelSource = ProxySocketCts.Token;
                while (!cancelSource.IsCancellationRequested) {
                    Socket proxyConnection = null;
                    try {
                        proxyConnection = ProxySocket.Accept();
                    } catch (SocketException e) {
                        if (e.SocketErrorCode != SocketError.Interrupted) { // Happens when the socket is closed by Stop()
                            Logger.Log(e);
                        }
                        break;
                    } catch (ObjectDisposedException) {
                        break;
                    }
                    // The NetworkStream owns the socket, so disposing the SslStream later also
                    // closes the socket.
                    var networkStream = new NetworkStream(proxyConnection, true);
                    // Client certificates are checked by ValidateClientCertificate, and the server
                    // certificate is supplied on demand by GetServerCertificate.
                    var sslStream = new SslStream(networkStream, false, ValidateClientCertificate, GetServerCertificate, EncryptionPolicy.RequireEncryption);

                    var cts = new CancellationTokenSource();
                    // The remote port is the id, matching the keys of ProxyMapping; if the
                    // endpoint is not an IPEndPoint, its full text is used instead.
                    string id = (proxyConnection.RemoteEndPoint as IPEndPoint)?.Port.ToString() ?? proxyConnection.RemoteEndPoint.ToString();
                    // Both dictionaries are filled before the handler task starts, so
                    // CloseConnection can always find the stream and its token.
                    lock (SslConnections) {
                        SslConnections[id] = sslStream;
                        CancellationTokenSources[sslStream] = cts;
                    }
                    Task.Factory.StartNew(async () => {
                        await HandleConnectionAsync(id, sslStream, cts.Token);
                    }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                }
            }, ProxySocketCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Safe to call more than once: the second call finds no entry and returns. It removes the
        /// stream, cancels and disposes its token source, then disposes the stream.
        /// </summary>
        private void CloseConnection(string connectionId) {
            lock (SslConnections) {
                if (!SslConnections.TryGetValue(connectionId, out SslStream stream)) {
                    return;
                }

                SslConnections.Remove(connectionId);

                if (CancellationTokenSources.TryGetValue(stream, out CancellationTokenSource cancelPendingRead)) {
                    CancellationTokenSources.Remove(stream);
                    cancelPendingRead.Cancel();
                    cancelPendingRead.Dispose();
                }
                stream.Dispose();
            }
        }

        private async Task HandleConnectionAsync(string connectionId, SslStream stream, CancellationToken cancellationToken) {
            try {
                // The true argument requires the browser to present a client certificate, which
                // ValidateClientCertificate then checks; a rejected handshake closes the
                // connection.
                await stream.AuthenticateAsServerAsync(GetServerCertificate(), true, SslProtocols.Tls11, false);
            } catch (Exception exception) when (exception is AuthenticationException || exception is IOException) {
                Logger.Log(exception);
                CloseConnection(connectionId);
                return;
            }

            // The browser name is found through the id, ProxyMapping and Browsers chain and is
            // empty when any link is missing.
            WebsocketConnected(this, new WebsocketConnectedEventArgs(GetBrowserNameForConnection(stream)));

            try {
                // The first read gets up to 16384 bytes; a longer message is completed by the
                // growing buffer below.
                byte[] buffer = new byte[16384];
                while (!cancellationToken.IsCancellationRequested) {
                    int n = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                    if (n == 0) {
                        break;
                    }

                    string message = Encoding.UTF8.GetString(buffer, 0, n);

                    // A header is expected as "content-length:" followed by the number and a
                    // newline, with the body after it. Reads without such a header are ignored.
                    int contentLengthIndex = message.IndexOf(CONTENT_LENGTH_HEADER);
                    int messageStart = contentLengthIndex == -1 ? -1 : message.IndexOf('\n', contentLengthIndex);

                    if (messageStart != -1 && contentLengthIndex != -1) {
                        // int.TryParse accepts surrounding whitespace, so a carriage return before
                        // the newline still parses. Example: "content-length:5\n" gives
                        // contentLengthIndex 0, messageStart 16 and length 5.
                        if (int.TryParse(message.Substring(contentLengthIndex + CONTENT_LENGTH_HEADER.Length, messageStart - contentLengthIndex - CONTENT_LENGTH_HEADER.Length), out int contentLength)) {
                            // The entire message doesn't fit into the buffer, we need to read more
                            byte[] availableBuffer = buffer;
                            int totalBytesRead = 0;
                            // Continuing the example, reading stops once the text is at least 5 +
                            // 16 + 1 = 22 characters long, or when the stream ends.
                            while (message.Length < contentLength + messageStart + 1) {
                                // Each pass enlarges the buffer by 16384 bytes, copies the bytes
                                // read so far and reads into the free space, then decodes
                                // everything again.
                                byte[] tempBuffer = new byte[availableBuffer.Length + buffer.Length];

                                totalBytesRead += n;
                                Array.Copy(availableBuffer, tempBuffer, totalBytesRead);
                                n = await stream.ReadAsync(tempBuffer, totalBytesRead, tempBuffer.Length - totalBytesRead, cancellationToken);
                                message = Encoding.UTF8.GetString(tempBuffer, 0, totalBytesRead + n);

                                availableBuffer = tempBuffer;

                                if (n == 0) {
                                    break;
                                }
                            }

                            // The body starts just after the newline, so in the example it is the
                            // 5 characters from index 17.
                            string messageBody = message.Substring(messageStart + 1);
                            // Replies produced while handling are sent back on this same
                            // connection rather than through the shared Send.
                            string command = WebsocketController.HandleMessage(messageBody, (m) => Send(m, connectionId));

                            // Ready flushes the queue, and a click marks this connection as the
                            // target for later app-initiated messages.
                            if (ExtensionCommand.Ready.Equals(command)) {
                                FlushSendQueue();
                            } else if (ExtensionCommand.ExtensionClicked.Equals(command) || ExtensionCommand.FieldClicked.Equals(command)) {
                                LastUsedConnectionId = connectionId;
                            }
                        }
                    }
                }
            } catch (TaskCanceledException) {
                // This indicates that we should cancel our read
            } catch (ObjectDisposedException) {
                // The WSS connection is closed ungracefully, so the IDispose callback on ReadAsync was called rather than a TaskCanceledException
            } finally {
                // Runs on a closed stream, cancellation, disposal or an empty read, so every
                // served connection is unregistered.
                CloseConnection(connectionId);
            }
        }

        /// <summary>
        /// Messages are dequeued one at a time under the lock and sent outside it. Anything queued
        /// more than 30 seconds earlier is dropped: one queued at 12:00:00 and flushed at 12:00:31
        /// is discarded.
        /// </summary>
        private void FlushSendQueue() {
            while (true) {
                (string message, DateTime date) queuedMessage;
                lock (SendQueue) {
                    if (SendQueue.Count == 0) {
                        break;
                    }
                    queuedMessage = SendQueue.Dequeue();
                }
                if (DateTime.Now - queuedMessage.date <= TimeSpan.FromSeconds(30)) {
                    Send(queuedMessage.message);
                }
            }
        }

        /// <summary>
        /// Looks up the id that holds this stream, then follows ProxyMapping and Browsers; an empty
        /// string means the name is unknown.
        /// </summary>
        private string GetBrowserNameForConnection(SslStream s) {
            lock (SslConnections) {
                foreach (string connectionId in SslConnections.Keys.ToList()) {
                    if (SslConnections.TryGetValue(connectionId, out SslStream stream) && stream == s && int.TryParse(connectionId, out int proxyPort) &&
                            ProxyMapping.TryGetValue(proxyPort, out int websocketPort) && Browsers.TryGetValue(websocketPort, out string browserName)) {
                        return browserName;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// The browser certificate is built from the PEM text and the connection's browser name. An
        /// unknown one raises UnregisteredWebsocketRequest with a verification token and fails the
        /// handshake; AcceptBrowser can later add it to the store.
        /// </summary>
        private bool ValidateClientCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            string certPem = ConvertToPemCertificate(certificate);
            BrowserCertificate browserCertificate = new BrowserCertificate(GetBrowserNameForConnection(sender as SslStream), certPem);
            bool result = CertificateService.HasValidatedBrowserCertificate(browserCertificate);
            if (!result) {
                Log("Unrecognized websocket certificate");
                ServerCertificate serverCertificate = CertificateService.GetServerCertificate();
                string verificationToken = CertificateService.CalculateVerificationToken(serverCertificate, browserCertificate);
                UnregisteredWebsocketRequest?.Invoke(this, new UnregisteredWebsocketRequestEventArgs(browserCertificate, serverCertificate, verificationToken));
            }
            return result;
        }

        private X509Certificate GetServerCertificate(
            object sender,
            string targetHost,
            X509CertificateCollection localCertificates,
            X509Certificate remoteCertificate,
            string[] acceptableIssuers) {
            return GetServerCertificate();
        }

        /// <summary>
        /// The converted certificate is cached for later handshakes. If conversion fails, the
        /// certificate is regenerated and the cache stays empty, so this call returns null and the
        /// next call converts the regenerated certificate.
        /// </summary>
        private X509Certificate GetServerCertificate() {
            if (ServerCertificate != null) {
                return ServerCertificate;
            }

            ServerCertificate serverCertificate = CertificateService.GetServerCertificate();
            Result<byte[]> result = EncryptionService.ConvertCertificatePkcs12(serverCertificate);
            if (result.IsSuccess) {
                ServerCertificate = new X509Certificate2(result.Value);
            } else {
                TrackEvent(ClientEvent.CertificateParseFailed, serverCertificate.PemCertificate);
                // If we can't parse the certificate, regenerate the certificate
                CertificateService.RegenerateServerCertificate();
            }
            return ServerCertificate;
        }

        /// <summary>
        /// Exports the certificate as DER, base64-encodes it and breaks it into 64-character lines
        /// between BEGIN and END markers; 130 characters become lines of 64, 64 and 2.
        /// </summary>
        private string ConvertToPemCertificate(X509Certificate certificate) {
            string base64Certificate = Convert.ToBase64String(certificate.Export(X509ContentType.Cert));
            int ctr = 0;
            StringBuilder pemCert = new StringBuilder();
            foreach (char c in base64Certificate) {
                if (ctr >= 64) {
                    ctr = 0;
                    pemCert.Append('\n');
                }
                pemCert.Append(c);
                ctr += 1;
            }

            pemCert.Insert(0, "-----BEGIN CERTIFICATE-----\n");
            pemCert.Append("\n-----END CERTIFICATE-----\n");
            return pemCert.ToString();
        }
    }
}
