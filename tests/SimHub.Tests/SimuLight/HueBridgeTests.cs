using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimHub.Plugins.SimuLight.HUE;
using Xunit;

namespace SimHub.Tests.SimuLight
{
    /// <summary>
    /// SimuLight's Hue client against a bridge that the test runs on this machine (127.0.0.1): the bridge knows
    /// one user and answers any other with its "unauthorized user" error.
    /// </summary>
    public class HueBridgeTests : IDisposable
    {
        private readonly HttpListener bridge = new HttpListener();
        private readonly string address;

        public HueBridgeTests()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so that HttpListener
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            address = $"127.0.0.1:{port}";
            bridge.Prefixes.Add($"http://{address}/");
            bridge.Start();
            // A background thread, so the serve loop does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (bridge.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Close is called, and that ends the loop.
                try { context = bridge.GetContext(); }
                catch { return; }
                // Only the user "peered" gets the light list; any other user gets the error array.
                var body = context.Request.Url.AbsolutePath == "/api/peered/lights"
                    ? "{\"1\":{\"name\":\"Desk\"},\"2\":{\"name\":\"Shelf\"}}"
                    : "[{\"error\":{\"type\":1,\"address\":\"/lights\",\"description\":\"unauthorized user\"}}]";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        [Fact]
        public void CheckUserNameAcceptsOnlyAUserThatTheBridgeKnows()
        {
            var peered = new LocalHueClientEx(address);
            peered.Initialize("peered");
            var stranger = new LocalHueClientEx(address);
            stranger.Initialize("stranger");

            Assert.True(peered.CheckUserName().Result);
            Assert.False(stranger.CheckUserName().Result);
        }

        public void Dispose()
        {
            bridge.Close();
        }
    }
}
