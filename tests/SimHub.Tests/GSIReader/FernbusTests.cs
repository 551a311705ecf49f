using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GSIReader.Fernbus;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    /// <summary>
    /// The bus game's local web interface stands in as a small HTTP server on 127.0.0.1:37337,
    /// the address the reader polls.
    /// </summary>
    public class FernbusTests
    {
        /// <summary>
        /// Serves one request per connection. It takes the path from the request line, consumes the
        /// headers up to the blank line, then answers 200 with the page for that path, or JSON null
        /// for unknown paths.
        /// </summary>
        private sealed class GameWebInterface : IDisposable
        {
            /// <summary>
            /// The port is fixed because the reader polls this address. Start throws if another
            /// listener already holds it.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 37337);
            private readonly Dictionary<string, string> pages;
            private readonly Thread thread;
            private volatile bool running = true;

            public GameWebInterface(Dictionary<string, string> pages)
            {
                this.pages = pages;
                listener.Start();
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            private void Serve()
            {
                while (running)
                {
                    TcpClient client;
                    // Stopping the listener makes a blocked AcceptTcpClient throw. Either
                    // exception ends the serving thread.
                    try { client = listener.AcceptTcpClient(); }
                    catch (SocketException) { return; }
                    catch (ObjectDisposedException) { return; }
                    using (client)
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        // For "GET /World HTTP/1.1" this gives "/World". A closed connection with
                        // no request line gives "".
                        var path = reader.ReadLine()?.Split(' ')[1] ?? "";
                        // The request headers must be read to the blank line before replying, or
                        // the reply would interleave with unread input.
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        var body = Encoding.UTF8.GetBytes(pages.TryGetValue(path, out var page) ? page : "null");
                        // Content-Length lets the client finish reading the body without waiting
                        // for the connection to close.
                        var head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                        stream.Flush();
                    }
                }
            }

            public void Dispose()
            {
                // The flag is cleared before Stop, so the loop does not wait for another client.
                // The join is bounded to one second.
                running = false;
                listener.Stop();
                thread.Join(1000);
            }
        }

        [Fact]
        public void PolledPagesBecomeTheVehicleAndWorld()
        {
            var pages = new Dictionary<string, string>
            {
                ["/Vehicles/Current"] = "{\"ActorName\":\"Coach\",\"Speed\":87.5,\"Rpm\":1450.0,\"MaxRpm\":2400,\"IndicatorState\":-1,\"IndicatorValue\":1,\"Gearbox\":{\"CurrentGear\":4}}",
                ["/World"] = "{\"LevelName\":\"Germany\",\"IsInMainMenu\":false,\"Temperature\":12.5}"
            };
            using (new GameWebInterface(pages))
            {
                var vehicle = FernbusHelper.GetVehicle();
                var world = FernbusHelper.GetWorld();

                Assert.Equal("Coach", vehicle.ActorName);
                Assert.Equal(87.5, vehicle.Speed);
                Assert.Equal(1450, vehicle.Rpm);
                Assert.Equal(2400, vehicle.MaxRpm);
                Assert.Equal(-1, vehicle.IndicatorState);
                Assert.Equal(4, vehicle.Gearbox.CurrentGear);
                Assert.Equal("Germany", world.LevelName);
                Assert.Equal(12.5, world.Temperature);
            }
        }
    }
}
