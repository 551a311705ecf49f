using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SimHub.Plugins.Web
{
    /// <summary>
    /// A browser socket that gets the serialized game data of every frame (and the map layout).
    /// WebPlugin keeps the open ones by ConnectionId. Written from WebPlugin's use of it.
    /// </summary>
    internal class GameDataWebSocketListenerWrap
    {
        private readonly WebSocket webSocket;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        public GameDataWebSocketListenerWrap(WebSocket webSocket)
        {
            this.webSocket = webSocket;
        }

        public Guid ConnectionId { get; } = Guid.NewGuid();

        public bool IsConnected => webSocket.State == WebSocketState.Open;

        /// <summary>One send at a time: a WebSocket takes no concurrent sends.</summary>
        public async Task SendSerializedGameData(string message)
        {
            await sendLock.WaitAsync();
            try
            {
                await webSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
