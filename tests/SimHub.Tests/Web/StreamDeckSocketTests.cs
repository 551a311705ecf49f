using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.StreamDeckButtons;
using SimHub.Plugins.Web;
using Xunit;

namespace SimHub.Tests.Web
{
    /// <summary>
    /// A browser's Stream Deck keys over a web socket (the socket as the server accepts one, over loopback TCP):
    /// the key's settings register it with the Stream Deck plugin, its face follows the property its label
    /// shows, and its presses run the key's action.
    /// </summary>
    public class StreamDeckSocketTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "StreamDeckSocketTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly WebSocket client;
        private readonly WebSocket server;
        private int pits;

        public StreamDeckSocketTests()
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(StreamDeckPlugin));
            manager.AddProperty("Gear", GetType(), "1");
            // Counts the times the key's action runs.
            manager.AddAction("Pit", GetType(), (m, name) => pits++);

            // A loopback TCP pair stands in for a browser connection; the listener stops once the
            // single connection is accepted.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcpClient = new TcpClient();
            tcpClient.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var tcpServer = listener.AcceptTcpClient();
            listener.Stop();
            // The client side is false for isServer and the server side true, as the WebSocket
            // protocol's masking rules require.
            client = WebSocketProtocol.CreateFromStream(tcpClient.GetStream(), false, null, TimeSpan.FromMinutes(1));
            server = WebSocketProtocol.CreateFromStream(tcpServer.GetStream(), true, null, TimeSpan.FromMinutes(1));
        }

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
            try { Directory.Delete(root, true); } catch { }
        }

        private void Send(string message)
        {
            client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        private async System.Threading.Tasks.Task<JObject> Receive()
        {
            // 1 MiB leaves room for a whole key image assembled from several frames.
            var buffer = new byte[1 << 20];
            int count = 0;
            WebSocketReceiveResult result;
            do
            {
                // Fragments are appended until EndOfMessage, so a message split across frames is
                // parsed whole.
                result = await client.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), CancellationToken.None);
                count += result.Count;
            }
            while (!result.EndOfMessage);
            return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
        }

        /// <summary>Runs the plugin's data updates until the socket's next message comes.</summary>
        private JObject ReceiveAfterUpdates()
        {
            // The receive starts before the updates, so a message sent during the first update
            // isn't missed.
            var message = Receive();
            var end = DateTime.UtcNow.AddSeconds(5);
            // The plugin sends only from its data updates, so they are driven every 20 ms for up
            // to 5 s.
            while (!message.Wait(20) && DateTime.UtcNow < end)
            {
                var data = new GameData();
                (manager.GetPlugin<IStreamDeckPlugin>()).DataUpdate(manager, ref data);
            }
            Assert.True(message.IsCompleted);
            return message.Result;
        }

        [Fact]
        public void KeyFaceFollowsItsPropertyAndItsPressRunsTheAction()
        {
            var listening = new StreamDeckWebSocketListenerWrap(server, null).Listen();
            // The key's label shows the Gear property, and its press runs the Pit action.
            Send("{uid:'key1',action:'setsettings',payload:{StreamDeckButtonSetting:{States:[{LabelMode:'Dynamic',TextExpression:{Expression:'[StreamDeckSocketTests.Gear]'}," +
                "StreamDeckAction:{ActionMode:'SimHubAction',SimHubActionName:'StreamDeckSocketTests.Pit'}}]}}}");

            // After the settings the key first gets its image, then its text.
            var face = ReceiveAfterUpdates();
            Assert.Equal("setimage", (string)face["Type"]);
            Assert.Equal("key1", (string)face["Uid"]);
            Assert.Equal("settext", (string)ReceiveAfterUpdates()["Type"]);

            manager.SetPropertyValue("Gear", GetType(), "2");
            var newFace = ReceiveAfterUpdates();
            Assert.Equal("setimage", (string)newFace["Type"]);
            // Changing Gear from "1" to "2" must produce a different image.
            Assert.NotEqual((string)face["Image"], (string)newFace["Image"]);

            // One press, down then up, runs the action exactly once.
            Send("{uid:'key1',action:'onKeyDown'}");
            Send("{uid:'key1',action:'onKeyUp'}");
            var end = DateTime.UtcNow.AddSeconds(5);
            while (pits == 0 && DateTime.UtcNow < end)
                Thread.Sleep(10);
            Assert.Equal(1, pits);
        }
    }
}
