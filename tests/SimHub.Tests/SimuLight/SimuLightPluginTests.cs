using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status;
using SimHub.Plugins.SimuLight;
using SimHub.Plugins.SimuLight.Models;
using SimHub.Tests.DataPlugins;
using SimHub.Tests.WelraLix;
using Xunit;

namespace SimHub.Tests.SimuLight
{
    /// <summary>
    /// SimuLight as PluginManager holds it, with a Hue entertainment group as its light: the bridge (REST) and its
    /// streaming port (UDP 2100) are run by the test on 127.0.0.1, and the bridge and its key are the ones the
    /// plugin's stores (files in the working folder) name.
    /// </summary>
    public class SimuLightPluginTests : IDisposable
    {
        /// <summary>
        /// Relative to the working folder, not to root, so Dispose has to clear these files
        /// separately from root.
        /// </summary>
        private const string Store = "PluginsData\\Common\\SimuLightSettings.";
        private readonly string root = Path.Combine(Path.GetTempPath(), "SimuLightTests" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener bridge = new HttpListener();
        /// <summary>
        /// Bound when the instance is built, so if port 2100 is already held, the test fails before
        /// the constructor body runs.
        /// </summary>
        private readonly UdpClient stream = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2100));
        private readonly PluginManager manager;

        public SimuLightPluginTests()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so HttpListener can take
            // that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            bridge.Prefixes.Add($"http://{address}/");
            bridge.Start();
            // A background thread, so it never keeps the test run alive. Serve ends once Dispose
            // closes the bridge.
            new Thread(Serve) { IsBackground = true }.Start();
            // Written before the plugin is enabled, so the bridge address and key are in place
            // when SimuLight reads them.
            File.WriteAllText(Store + "HueBridges.json", "{\"B1\":{\"BridgeId\":\"B1\",\"IpAddress\":\"" + address + "\"}}");
            File.WriteAllText(Store + "HueKeys.json", "{\"B1\":{\"username\":\"peered\",\"clientkey\":\"00\"}}");
            manager = new PluginManager(root);
        }

        private void Serve()
        {
            while (bridge.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once bridge.Close() runs, and that ends this thread.
                try { context = bridge.GetContext(); }
                catch { return; }
                var path = context.Request.Url.AbsolutePath;
                // The name page, entertainment group 7 holding light 3, and a success array for
                // every other request.
                var body = path == "/description.xml" ? "<root><device><friendlyName>Bridge</friendlyName></device></root>"
                    : path == "/api/peered/groups" ? "{\"7\":{\"name\":\"Desk\",\"type\":\"Entertainment\",\"lights\":[\"3\"],\"locations\":{\"3\":[0,0,0]}}}"
                    : "[{\"success\":{}}]";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private void Feed(string gear)
        {
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.Gear), gear);
            manager.OnDataUpdated(data);
        }

        /// <summary>Feeds the gear until the light's streamed RGB (16 bits a channel) is the one expected.</summary>
        private bool Streams(string gear, Color expected)
        {
            // Without a timeout Receive would block. With it, each 200 ms miss throws and the loop
            // feeds another frame.
            stream.Client.ReceiveTimeout = 200;
            var until = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < until)
            {
                Feed(gear);
                try
                {
                    IPEndPoint from = null;
                    var frame = stream.Receive(ref from);
                    // Byte 18 is the low byte of the light id, 3 as the group lists. Bytes 19, 21
                    // and 23 are the high bytes of the 16-bit R, G and B, so Lime is matched as 0,
                    // 255, 0.
                    if (frame.Length >= 25 && frame[18] == 3 && frame[19] == expected.R && frame[21] == expected.G && frame[23] == expected.B)
                    {
                        return true;
                    }
                }
                catch (SocketException)
                {
                }
            }
            return false;
        }

        // Windows only: a device moved onto its area raises the change through Application.Current.Dispatcher.InvokeAsync,
        // which Mono's WindowsBase leaves unimplemented (and no Application runs there).
        [WpfFact]
        public void TheHueLightTakesTheEffectColourThatTheGameDataLights()
        {
            manager.EnablePlugin(typeof(SimuLightPlugin));
            var settings = manager.GetPlugin<SimuLightPlugin>().Settings;
            // One LED lit Lime only while gear "7" is shown.
            var group = new GameRunningGroupContainer();
            group.LedContainers.Add(new GearContainer { Gear = "7", Color = Color.Lime, LedCount = 1 });
            settings.BluetoothSettings.EffectsDriver.Settings.CurrentProfile.LedContainers.Add(group);
            settings.EnableCaptureEngine = false;
            var hue = new AssociatedHueDevice(1) { BridgeID = "B1", GroupID = "7" };
            settings.BluetoothSettings.Devices.Add(hue);
            hue.CaptureAreas[0].UseEffects = true;
            // The device and then the Bluetooth output are enabled last, after the group and area
            // are set up.
            hue.IsEnabled = true;
            settings.BluetoothSettings.IsEnabled = true;

            Assert.True(Streams("7", Color.Lime));
            // Gear "2" matches no container, so the light goes back to black.
            Assert.True(Streams("2", Color.Black));
        }

        public void Dispose()
        {
            var plugin = manager.GetPlugin<SimuLightPlugin>();
            // The ?. covers a run that never reached EnablePlugin.
            plugin?.FinalizePlugin();
            plugin?.Settings.BluetoothSettings.EffectsDriver.Dispose();
            plugin?.Settings.OutputSettings.EffectsDriver.Dispose();
            bridge.Close();
            // Frees port 2100 for the next test.
            stream.Close();
            foreach (var file in Directory.GetFiles("."))
            {
                if (Path.GetFileName(file).StartsWith(Store, StringComparison.Ordinal))
                {
                    File.Delete(file);
                }
            }
            Directory.Delete(root, true);
        }
    }
}
