using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.OctoPrint;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.DataPlugins
{
    /// <summary>
    /// The OctoPrint plugin as the manager holds it, polling a printer server that the test runs on this machine.
    /// </summary>
    public class OctoPrintTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "OctoPrintTests" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener server = new HttpListener();
        private readonly string address;
        private PluginManager manager;
        private bool printerAnswers = true;

        public OctoPrintTests()
        {
            // Port 0 lets the system choose a free port. The probe is stopped so HttpListener can
            // take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            address = $"http://127.0.0.1:{port}/";
            server.Prefixes.Add(address);
            server.Start();
            // A background thread, so a blocked GetContext cannot keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (server.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, which ends the loop.
                try { context = server.GetContext(); }
                catch { return; }
                var path = context.Request.Url.AbsolutePath;
                // A wrong apikey gets 403 with an empty JSON body. Any other unknown path gets 200
                // with the same body.
                string body = "{}";
                if (context.Request.QueryString["apikey"] != "key")
                    context.Response.StatusCode = 403;
                else if (path == "/api/job")
                    body = "{\"job\":{\"file\":{\"name\":\"part.gcode\"}},\"progress\":{\"completion\":42.5,\"printTimeLeft\":3600},\"state\":\"Printing\"}";
                else if (path == "/api/printer" && printerAnswers)
                    body = "{\"temperature\":{\"tool0\":{\"actual\":201.5,\"target\":210},\"bed\":{\"actual\":59.5,\"target\":60}}}";
                else if (path == "/api/printer")
                    context.Response.StatusCode = 409;
                // Every request is answered and closed, whatever its status, so no plugin call is
                // left waiting on an open response.
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private void StartPlugin()
        {
            manager = new PluginManager(root);
            // The settings are written before the plugin is enabled, so it starts polling this
            // server with this key.
            new AccountSettings { Address = address, ApiKey = "key" }.ToJsonFile(manager.GetCommonStoragePath("OctoPrintPluginSettings.json"));
            manager.EnablePlugin(typeof(OctoPrintPlugin));
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Gives up after 10 s without failing; the asserts that follow report what was not
            // reached.
            var until = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < until)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            // manager is null if StartPlugin never ran. The plugin is ended before the server
            // closes.
            manager?.GetPlugin<OctoPrintPlugin>()?.End(manager);
            server.Close();
            Directory.Delete(root, true);
        }

        [Fact]
        public void PropertiesComeFromTheServedStatus()
        {
            StartPlugin();
            WaitFor(() => manager.GetPlugin<OctoPrintPlugin>().Account.Connected);

            Assert.Equal("part.gcode", manager.GetPropertyValue("OctoPrintPlugin.JobFileName"));
            Assert.Equal(42.5, manager.GetPropertyValue("OctoPrintPlugin.JobProgressCompletion"));
            // printTimeLeft is in seconds, so 3600 is one hour.
            Assert.Equal(TimeSpan.FromHours(1), manager.GetPropertyValue("OctoPrintPlugin.JobProgressPrintTimeLeft"));
            // Tool0Temp and BedTemp carry the targets; the Actual properties carry the measured
            // values.
            Assert.Equal(210.0, manager.GetPropertyValue("OctoPrintPlugin.Tool0Temp"));
            Assert.Equal(201.5, manager.GetPropertyValue("OctoPrintPlugin.Tool0Actual"));
            Assert.Equal(60.0, manager.GetPropertyValue("OctoPrintPlugin.BedTemp"));
            Assert.Equal(59.5, manager.GetPropertyValue("OctoPrintPlugin.BedActual"));
        }

        [Fact]
        public void AnErrorStatusOnOneEndpointLeavesTheOthersRead()
        {
            printerAnswers = false;
            StartPlugin();
            WaitFor(() => manager.GetPlugin<OctoPrintPlugin>().Account.Connected);

            Assert.True(manager.GetPlugin<OctoPrintPlugin>().Account.Connected);
            Assert.Equal("part.gcode", manager.GetPropertyValue("OctoPrintPlugin.JobFileName"));
            // With /api/printer answering 409, the temperatures keep their 0.0 while the job is
            // still read.
            Assert.Equal(0.0, manager.GetPropertyValue("OctoPrintPlugin.Tool0Temp"));
            Assert.Equal(0.0, manager.GetPropertyValue("OctoPrintPlugin.BedActual"));
        }
    }
}
