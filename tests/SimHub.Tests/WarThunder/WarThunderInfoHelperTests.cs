using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WarThunder;
using Xunit;

namespace SimHub.Tests.WarThunder
{
    public class WarThunderInfoHelperTests
    {
        /// <summary>Stands in for the game's local web interface: answers each GET by its path, then closes.</summary>
        private static Task Serve(TcpListener listener, int requests)
        {
            return Task.Run(() =>
            {
                // One connection per request; the test serves exactly two, one for GetState and
                // one for GetIndicators.
                for (int i = 0; i < requests; i++)
                {
                    using (var socket = listener.AcceptTcpClient())
                    {
                        var stream = socket.GetStream();
                        var buffer = new byte[1024];
                        var request = new StringBuilder();
                        // Reads until the blank line that ends the headers; a GET carries no body.
                        while (!request.ToString().Contains("\r\n\r\n"))
                            request.Append(Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                        // The trailing space matches the path "/state" exactly; every other path
                        // gets the indicators body.
                        var body = request.ToString().StartsWith("GET /state ")
                            ? "{\"valid\": true, \"TAS, km/h\": 412, \"RPM 1\": 2400, \"RPM 2\": 2550, \"throttle 1, %\": 85}"
                            : "{\"valid\": true, \"type\": \"spitfire_mk1\", \"speed_01\": 114.5, \"oil_pressure\": 63.5, \"aviahorizon_pitch\": -3.25, \"compass\": 271.0}";
                        // body.Length equals its byte count only because the body is ASCII.
                        var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                        stream.Write(response, 0, response.Length);
                    }
                }
            });
        }

        [Fact]
        public void StateAndIndicatorsAreReadFromTheGamesWebInterface()
        {
            // Port 0 lets the system pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            WarThunderInfoHelper.Address = "127.0.0.1";
            // Port is static, so it is reset to 8111 in the finally block for the tests that
            // follow.
            WarThunderInfoHelper.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                var game = Serve(listener, 2);
                var state = WarThunderInfoHelper.GetState();
                var indicators = WarThunderInfoHelper.GetIndicators();
                // Both requests must be served within 5 s, or the assert fails instead of the test
                // hanging.
                Assert.True(game.Wait(5000));

                // Keys with spaces and commas reach their properties through JsonDict.
                Assert.True(state.Valid);
                Assert.Equal(412, state.TAS);
                // The key "RPM 2" lands in RPM2; "RPM 1" is ignored here.
                Assert.Equal(2550, state.RPM2);
                Assert.Equal(85, state.Throttle1);
                Assert.Equal("spitfire_mk1", indicators.type);
                Assert.Equal(114.5, indicators.speed_01);
                Assert.Equal(-3.25, indicators.aviahorizon_pitch);
                Assert.Equal(271.0, indicators.compass);
            }
            finally
            {
                listener.Stop();
                WarThunderInfoHelper.Port = 8111;
            }
        }

        [Fact]
        public void NoGameListeningThrowsSoThePollerCountsAFailure()
        {
            // Takes a free port and stops listening on it, so a connection to it is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WarThunderInfoHelper.Port = port;
            try
            {
                // Any SocketException subtype passes, such as a refused connection.
                Assert.ThrowsAny<SocketException>(() => WarThunderInfoHelper.GetState());
            }
            finally
            {
                WarThunderInfoHelper.Port = 8111;
            }
        }
    }
}
