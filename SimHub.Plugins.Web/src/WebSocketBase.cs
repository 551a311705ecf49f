using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace SimHub.Plugins.Web
{
    /// <summary>
    /// One browser web socket accepted by the server: Listen tells of the client's connection,
    /// raises OnMessage for each text message it sends and OnClientDisconnected when it closes;
    /// SendString sends text, one send at a time. Written from its subclasses' use.
    /// </summary>
    public abstract class WebSocketBase
    {
        protected readonly WebSocket webSocket;
        private readonly HttpContext httpContext;
        /// <summary>
        /// Serialises SendString callers, because a WebSocket allows only one SendAsync in flight
        /// at a time.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        protected WebSocketBase(WebSocket webSocket, HttpContext httpContext)
        {
            this.webSocket = webSocket;
            this.httpContext = httpContext;
        }

        public event EventHandler<ClientConnected> OnClientConnected;

        public event EventHandler<MessageReceived> OnMessage;

        public event EventHandler OnClientDisconnected;

        /// <summary>Who connected (set when Listen starts).</summary>
        public ClientConnected ClientConnected { get; private set; }

        public bool IsConnected => webSocket.State == WebSocketState.Open;

        /// <summary>
        /// Runs the socket until the client closes it or the connection drops.
        /// </summary>
        public async Task Listen()
        {
            // With no HttpContext, all three fields are null.
            ClientConnected = new ClientConnected
            {
                UserAgent = httpContext?.Request.Headers["User-Agent"].ToString(),
                ClientIp = httpContext?.Connection.RemoteIpAddress?.ToString(),
                ClientId = httpContext?.TraceIdentifier,
            };
            OnClientConnected?.Invoke(this, ClientConnected);
            var buffer = new byte[8192];
            try
            {
                while (webSocket.State == WebSocketState.Open)
                {
                    // A fresh stream per message: frames of up to 8192 bytes are appended until
                    // EndOfMessage, so text longer than the buffer arrives whole.
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        // A close frame ends the receive loop too; answering with CloseAsync
                        // completes the close handshake before leaving.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                            break;
                        }
                        // Binary messages are read but dropped.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            // A failing handler is only logged, so one bad message does not end
                            // the loop and disconnect the client.
                            try
                            {
                                OnMessage?.Invoke(this, new MessageReceived { Message = Encoding.UTF8.GetString(message.ToArray()) });
                            }
                            catch (Exception e)
                            {
                                Logging.Current.Error(e.ToString());
                            }
                        }
                    }
                }
            }
            catch (WebSocketException)
            {
                // The connection dropped: the client is gone.
            }
            finally
            {
                // Raised exactly once per Listen, whether the client closed, the connection
                // dropped or another exception is on its way out.
                OnClientDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task SendString(string message)
        {
            await sendLock.WaitAsync();
            try
            {
                // Once the socket is no longer Open, the message is dropped without error.
                if (IsConnected)
                    await webSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
