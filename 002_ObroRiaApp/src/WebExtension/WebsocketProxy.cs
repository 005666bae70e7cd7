/*
 * Bridges one websocket session to one TCP connection. On open, an optional callback can reject
 * the client by its remote port; otherwise a new TCP socket connects to the configured address and
 * port, and both ports are reported through the connect callback. A long-running task then reads
 * bytes from the socket and sends them to the websocket as base64 text. Websocket messages flow
 * the other way: they are decoded from base64 and written to the socket. Closing the session
 * cancels the reader and closes the socket, and the reader ending also closes the session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ObroRia.Services.Interfaces;
using WebSocketSharp;
using LogLevel = ObroRia.Services.Interfaces.LogLevel;
using WebSocketSharp.Server;

namespace ObroRia.App.WebExtension
{
    internal class WebsocketProxy: WebSocketBehavior
    {
        #region Properties

        private ILoggerService Logger { get; }

        private IPAddress Address { get; }

        private int Port { get; }

        private Socket Socket { get; set; }
        
        private Action<int, int> OnConnectCallback { get; }

        private Func<int, bool> VerifyCodeSignatureCallback { get; }

        private CancellationTokenSource CancellationTokenSource { get; set; }

        #endregion

        public WebsocketProxy(IPAddress address, int port, Action<int, int> onConnectCallback, Func<int, bool> verifyCodeSignatureCallback, ILoggerService logger)
        {
            Address = address;
            Port = port;
            OnConnectCallback = onConnectCallback;
            VerifyCodeSignatureCallback = verifyCodeSignatureCallback;
            Logger = logger;
        }

        #region WebSocketBehavior Implementation
        
        private void Close()
        {
            Sessions.CloseSession(ID);
        }

        protected override void OnOpen()
        {
            Logger.Log("Opened websocket connection");

            // The lifted negation leaves null when no callback is set, and ?? false then lets the
            // connection through; only a callback returning false blocks it.
            var isExtensionBlocked = !VerifyCodeSignatureCallback?.Invoke(Context.UserEndPoint.Port) ?? false;

            if (isExtensionBlocked)
            {
                Logger.Log("Extension code signature verification failed, closing websocket connection");
                Close();
                return;
            }

            Socket = new Socket(SocketType.Stream, ProtocolType.Tcp);

            try
            {
                Socket.Connect(Address, Port);
            }
            catch (SocketException ex)
            {
                Logger.Log(ex);
                Logger.Log("Proxy socket connection failed, closing websocket connection");
                Close();
                return;
            }

            // The callback receives the proxy socket's local port first, then the websocket
            // client's port.
            if (Socket.LocalEndPoint is IPEndPoint endPoint)
            {
                OnConnectCallback?.Invoke(endPoint.Port, Context.UserEndPoint.Port);
            }

            CancellationTokenSource = new CancellationTokenSource();

            // The token is passed both as state and as the task's token, so a session closed
            // before the task starts never runs the loop.
            Task.Factory.StartNew(state =>
            {
                var cancellationToken = (CancellationToken) state;
                
                // The buffer is 16 KiB (1 << 14 = 16384 bytes).
                var receiveBuffer = new byte[1 << 14];
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        // Receive blocks. It returns 0 when the peer closes gracefully.
                        // Cancellation is only checked between receives, so OnClose relies on
                        // closing the socket to break a pending call.
                        var received = Socket.Receive(receiveBuffer);
                        if (received == 0)
                        {
                            break;
                        }

                        byte[] data;
                        // Bytes already queued are merged into the same websocket message. For
                        // example, if 16384 bytes are received and 500 more are available, an
                        // array of 16884 bytes gets the first 16384 copied in, and the second
                        // Receive fills the remaining 500 bytes.
                        if (Socket.Available > 0)
                        {
                            data = new byte[received + Socket.Available];
                            Array.Copy(receiveBuffer, data, received);
                            received += Socket.Receive(data, received, data.Length-received, SocketFlags.None);
                        }
                        else
                        {
                            // Reusing the shared buffer is fine because only the first received
                            // bytes are encoded.
                            data = receiveBuffer;
                        }

                        var serializedMessage = Convert.ToBase64String(data, 0, received);
                        Send(serializedMessage);
                    }
                }
                catch (ObjectDisposedException)
                {}
                catch (SocketException ex)
                {
                    // Interrupted is expected when OnClose closes the socket during a blocking
                    // Receive, so only other errors are logged.
                    if (ex.SocketErrorCode != SocketError.Interrupted)
                    {
                        Logger.Log(ex);
                    }
                }
                finally
                {
                    // However the loop ends, the websocket session is closed too, so a TCP-side
                    // disconnect also closes the websocket side.
                    Close();
                }

            }, CancellationTokenSource.Token, CancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            CancellationTokenSource?.Cancel();
            CancellationTokenSource?.Dispose();
            CancellationTokenSource = null;
            try
            {
                // Shutdown can throw if the socket never connected. The exception is swallowed so
                // that Close and the cleanup below still run.
                Socket?.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {}
            Socket?.Close();
            Socket = null;
            Logger.Log("Closed websocket connection");
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // Each message must be base64 text. It is decoded and written to the TCP socket as one
            // chunk.
            var msg = Convert.FromBase64String(e.Data);
            Socket.Send(msg);
        }

        protected override void OnError(ErrorEventArgs e)
        {
            Logger.Log(e.Message, LogLevel.Error);
            Logger.Log(e.Exception);
        }

        #endregion
    }
}
