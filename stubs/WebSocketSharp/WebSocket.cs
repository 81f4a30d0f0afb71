// Stand-in for websocket-sharp's client WebSocket (the library is not used here): runs over System.Net.WebSockets.ClientWebSocket, URL mapped by STANDIN_ROUTES.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp.Net;

namespace WebSocketSharp
{
    /// <summary>
    /// A websocket client. ConnectAsync starts a background thread that connects, raises OnOpen, then
    /// receives and raises OnMessage per complete message; OnClose is raised once when the connection ends
    /// either way. A failed connect raises OnError then OnClose (code 1006). All events are raised on that
    /// background thread; Send and Close may be called from any thread.
    /// </summary>
    public class WebSocket
    {
        private const int CloseWaitMilliseconds = 5000;

        private enum State
        {
            New,
            Connecting,
            Open,
            Closing,
            Closed,
        }

        private readonly object sync = new object();
        private readonly object sendLock = new object();
        private readonly string url;
        private readonly string[] protocols;
        private NameValueCollection headers = new NameValueCollection();
        private State state = State.New;
        private ClientWebSocket socket;
        private CancellationTokenSource connectCancel;
        private Thread worker;
        private ManualResetEventSlim finished;
        private bool closeRequested;

        public event EventHandler OnOpen;
        public event EventHandler<CloseEventArgs> OnClose;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<MessageEventArgs> OnMessage;

        public WebSocket(string url, params string[] protocols)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "ws" && uri.Scheme != "wss"))
            {
                throw new ArgumentException("Not a WebSocket URL: " + url, nameof(url));
            }
            this.url = url;
            this.protocols = protocols ?? new string[0];
        }

        public ClientSslConfiguration SslConfiguration { get; } = new ClientSslConfiguration();

        /// <summary>Replaces the custom headers sent with the opening handshake of the next connect.</summary>
        public void SetHeaders(NameValueCollection headers)
        {
            lock (sync)
            {
                this.headers = headers == null ? new NameValueCollection() : new NameValueCollection(headers);
            }
        }

        /// <summary>Starts connecting and returns at once; ignored while connecting or open.</summary>
        public void ConnectAsync()
        {
            lock (sync)
            {
                if (state == State.Connecting || state == State.Open || state == State.Closing)
                {
                    return;
                }
                state = State.Connecting;
                closeRequested = false;
                socket = new ClientWebSocket();
                connectCancel = new CancellationTokenSource();
                finished = new ManualResetEventSlim(false);
                var s = socket;
                var token = connectCancel.Token;
                var headerCopy = new NameValueCollection(headers);
                var done = finished;
                worker = new Thread(() => Run(s, headerCopy, token, done))
                {
                    IsBackground = true,
                    Name = "websocket " + url,
                };
                worker.Start();
            }
        }

        /// <summary>Sends a text message; blocks until it is written. Not open: raises OnError.</summary>
        public void Send(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            ClientWebSocket s;
            lock (sync)
            {
                s = state == State.Open ? socket : null;
            }
            if (s == null)
            {
                RaiseError("The current state of the connection is not Open.", new InvalidOperationException("The connection is not open."));
                return;
            }
            var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(data));
            try
            {
                lock (sendLock)
                {
                    Task.Run(() => s.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None)).GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                RaiseError("An exception has occurred while sending data.", e);
            }
        }

        /// <summary>
        /// Closes the connection (close frame with status 1000) and waits until OnClose has been raised,
        /// at most about five seconds. Does nothing when not connecting or open.
        /// </summary>
        public void Close()
        {
            ClientWebSocket s;
            ManualResetEventSlim done;
            Thread thread;
            bool wasConnecting;
            lock (sync)
            {
                if (state != State.Connecting && state != State.Open)
                {
                    return;
                }
                wasConnecting = state == State.Connecting;
                state = State.Closing;
                closeRequested = true;
                s = socket;
                done = finished;
                thread = worker;
                if (wasConnecting)
                {
                    connectCancel.Cancel();
                }
            }
            if (!wasConnecting)
            {
                try
                {
                    lock (sendLock)
                    {
                        Task.Run(() => s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None))
                            .Wait(CloseWaitMilliseconds);
                    }
                }
                catch (Exception)
                {
                    // The receive loop notices the broken connection and reports the close.
                }
            }
            if (Thread.CurrentThread == thread)
            {
                return; // called from an event handler: the loop finishes after the handler returns
            }
            if (!done.Wait(CloseWaitMilliseconds))
            {
                s.Abort();
                done.Wait(CloseWaitMilliseconds);
            }
        }

        private void Run(ClientWebSocket s, NameValueCollection headerCopy, CancellationToken token, ManualResetEventSlim done)
        {
            try
            {
                try
                {
                    foreach (string protocol in protocols)
                    {
                        s.Options.AddSubProtocol(protocol);
                    }
                    foreach (string name in headerCopy.AllKeys)
                    {
                        s.Options.SetRequestHeader(name, headerCopy[name]);
                    }
                    var target = new Uri(StandInRoutes.Map(url));
                    s.ConnectAsync(target, token).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    bool requested;
                    lock (sync)
                    {
                        requested = closeRequested;
                        state = State.Closed;
                    }
                    const string message = "An exception has occurred while connecting.";
                    if (!requested)
                    {
                        RaiseError(message, e);
                    }
                    s.Dispose();
                    RaiseClose(1006, requested ? "" : message, false);
                    return;
                }

                bool closing;
                lock (sync)
                {
                    if (state == State.Connecting)
                    {
                        state = State.Open;
                    }
                    closing = closeRequested;
                }
                if (!closing)
                {
                    Raise(() => OnOpen?.Invoke(this, EventArgs.Empty), "OnOpen");
                }
                else
                {
                    // Close came while the handshake was finishing: complete the closing handshake.
                    try
                    {
                        lock (sendLock)
                        {
                            s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(CloseWaitMilliseconds);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                Receive(s);
            }
            finally
            {
                done.Set();
            }
        }

        private void Receive(ClientWebSocket s)
        {
            var buffer = new byte[16384];
            var message = new MemoryStream();
            ushort code = 1005;
            string reason = "";
            bool clean = false;
            Exception failure = null;
            try
            {
                while (true)
                {
                    var result = s.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (result.CloseStatus.HasValue && result.CloseStatus.Value != WebSocketCloseStatus.Empty)
                        {
                            code = (ushort)result.CloseStatus.Value;
                        }
                        reason = result.CloseStatusDescription ?? "";
                        if (s.State == WebSocketState.CloseReceived)
                        {
                            // The server started the close: answer it to complete the handshake.
                            try
                            {
                                lock (sendLock)
                                {
                                    var status = code == 1005 ? WebSocketCloseStatus.NormalClosure : (WebSocketCloseStatus)code;
                                    s.CloseOutputAsync(status, "", CancellationToken.None).Wait(CloseWaitMilliseconds);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        clean = true;
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        var args = new MessageEventArgs(result.MessageType == WebSocketMessageType.Binary, message.ToArray());
                        message.SetLength(0);
                        Raise(() => OnMessage?.Invoke(this, args), "OnMessage");
                    }
                }
            }
            catch (Exception e)
            {
                failure = e;
            }

            bool requested;
            lock (sync)
            {
                requested = closeRequested;
                state = State.Closed;
            }
            s.Dispose();
            if (failure != null && !requested)
            {
                const string text = "An exception has occurred while receiving.";
                RaiseError(text, failure);
                RaiseClose(1006, text, false);
            }
            else
            {
                RaiseClose(code, reason, clean);
            }
        }

        private void Raise(Action raise, string eventName)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                RaiseError("An exception has occurred during an " + eventName + " event.", e);
            }
        }

        private void RaiseError(string message, Exception exception)
        {
            try
            {
                OnError?.Invoke(this, new ErrorEventArgs(message, exception));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[websocket] OnError handler failed: " + e);
            }
        }

        private void RaiseClose(ushort code, string reason, bool wasClean)
        {
            try
            {
                OnClose?.Invoke(this, new CloseEventArgs(code, reason, wasClean));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[websocket] OnClose handler failed: " + e);
            }
        }
    }
}
