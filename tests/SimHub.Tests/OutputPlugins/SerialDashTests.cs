using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArqSerialLib;
using SerialDash;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash;
using SimHub.Plugins.OutputPlugins.Dash.NCalcTemplating;
using SimHub.Tests.SerialDash;
using SimHub.Tests.SimHubPlugins;
using Xunit;

namespace SimHub.Tests.OutputPlugins
{
    /// <summary>
    /// The serial dash chain: a screen module's text from the game data, through the multiple-dash
    /// controller (which finds its dashes with the port scanner) to the frames the dashes receive.
    /// </summary>
    [Collection("ComportScanner")]
    public class SerialDashTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp folder for the plugin manager, so tests never share
        /// settings; Dispose deletes it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "SerialDashTests" + Guid.NewGuid().ToString("N"));
        private readonly List<DashDevice> devices = new List<DashDevice>();
        /// <summary>
        /// The scanner is one shared instance, so its hooks are saved here and restored in Dispose.
        /// The "ComportScanner" collection keeps xUnit from running these tests at the same time as
        /// others that change them.
        /// </summary>
        private readonly Func<string[]> portNames = ComportScanner.Instance.PortNames;
        private readonly Func<string, int, ArqSerial> openPort = ComportScanner.Instance.OpenPort;

        private void Plug(params DashDevice[] dashes)
        {
            devices.AddRange(dashes);
            // The lambda reads the devices list each time it runs, so dashes plugged later are
            // still listed.
            ComportScanner.Instance.PortNames = () => devices.Select(i => i.Port.PortName).ToArray();
            // Only plugged ports can be opened: First throws for any other name.
            ComportScanner.Instance.OpenPort = (port, baudRate) => new ArqSerial(devices.First(i => i.Port.PortName == port).Port) { ReadTimeout = 5000 };
        }

        private static void WaitConnected(MultipleSerialDashController dash, int count)
        {
            // Dashes connect after Init returns, so poll for up to 10 seconds. The assert then
            // reports the real count if they never all connect.
            var until = DateTime.UtcNow.AddSeconds(10);
            while (dash.ConnectedDevices.Count(i => i != null) < count && DateTime.UtcNow < until)
                System.Threading.Thread.Sleep(10);
            Assert.Equal(count, dash.ConnectedDevices.Count(i => i != null));
        }

        [Fact]
        public void GameDataBecomesTheTextFrameOfTheDash()
        {
            var manager = new PluginManager(root);
            manager.EnablePlugin(typeof(RecordingPlugin));
            manager.GetPlugin<RecordingPlugin>().Speed = 123.4;
            var module = new ScreenModule();
            module.ModuleParts.Add(new ScreenModulePart { Mode = ScreenPartMode.Text, Value = "S" });
            module.ModuleParts.Add(new ScreenModulePart { Mode = ScreenPartMode.Expression, Value = "RecordingPlugin.Speed", Format = "0" });
            var device = new DashDevice();
            Plug(device);
            var dash = new MultipleSerialDashController(new List<DashSettings> { new DashSettings { displayModules = 999, RgbLeds = 999 } });
            dash.Init();
            try
            {
                WaitConnected(dash, 1);
                using (var engine = new NCalcTemplateParser(manager))
                    dash.SetText(0, TextGenerator.GetText(manager, module.ModuleParts, engine));
                // LED 2 shows up as bit 2 of the text frame's last byte: 1 << 2 = 0b100.
                dash.SetLedColor(0, 2, LedColor.Green);
                dash.Send(null);
                device.WaitFor(() => device.Command(DashProtocol.PROTOCOL_COMMAND_SENDTEXT) != null);

                // Frame layout: header, command, screen index 0, font data, then two LED bytes.
                var expected = new List<byte> { DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_SENDTEXT, 0 };
                // "S" plus Speed 123.4 in format "0" gives "S123".
                expected.AddRange(SerialDashController.getDataFromDefaultFont("S123", false));
                expected.AddRange(new byte[] { 0, 0b100 });
                Assert.Equal(expected.ToArray(), device.Command(DashProtocol.PROTOCOL_COMMAND_SENDTEXT));
                Assert.Equal("S123", dash.DisplayState[0]);
            }
            finally
            {
                // End runs even when an assert fails, so the controller stops using the ports
                // before Dispose disposes the devices.
                dash.End();
            }
        }

        [Fact]
        public void ScreensAndLedsAreNumberedAcrossTheNamedDashes()
        {
            var first = new DashDevice { Name = "Left", UniqueId = "L1" };
            var second = new DashDevice { Name = "Right", UniqueId = "R1", Modules = 2 };
            Plug(first, second);
            var dash = new MultipleSerialDashController(new List<DashSettings>
            {
                new DashSettings { deviceName = "Left", deviceUniqueId = "L1", displayModules = 1, RgbLeds = 1 },
                new DashSettings { deviceName = "Right", deviceUniqueId = "R1", displayModules = 2, RgbLeds = 2 },
            });
            // Logical screen 0 goes to physical 2. The first dash owns physical 0, so physical 2
            // is module index 1 of the second dash.
            dash.ScreenMap = new List<int> { 2, 1, 0 };
            dash.Init();
            try
            {
                WaitConnected(dash, 2);
                Assert.Equal(new[] { "Left", "Right" }, dash.ConnectedDevices.Select(i => i.DeviceName));
                dash.SetText(0, "1");
                dash.SetRGBLedColor(1, System.Drawing.Color.FromArgb(1, 2, 3));
                dash.Send(null);
                first.WaitFor(() => first.Command(DashProtocol.PROTOCOL_COMMAND_SENDRGB) != null);
                // The second dash has two modules, so wait for a text frame for each of them.
                second.WaitFor(() => second.Commands.Count(i => i[1] == DashProtocol.PROTOCOL_COMMAND_SENDTEXT) == 2 && second.Command(DashProtocol.PROTOCOL_COMMAND_SENDRGB) != null);

                // Logical screen 0 is physical screen 2: the second screen of the second dash.
                var texts = second.Commands.Where(i => i[1] == DashProtocol.PROTOCOL_COMMAND_SENDTEXT).ToList();
                Assert.Equal(SerialDashController.getDataFromDefaultFont("1", false), texts.Single(i => i[2] == 1).Skip(3).Take(8).ToArray());
                // A screen that no text was sent to goes out as the font data of an empty string.
                Assert.Equal(SerialDashController.getDataFromDefaultFont("", false), texts.Single(i => i[2] == 0).Skip(3).Take(8).ToArray());
                // RGB led 1 is the first led of the second dash (the first one takes one led).
                Assert.Equal(new byte[] { 3, DashProtocol.PROTOCOL_COMMAND_SENDRGB, 0, 0, 0 }, first.Command(DashProtocol.PROTOCOL_COMMAND_SENDRGB).Take(5).ToArray());
                // LED 0 of the second dash carries 1,2,3 and its LED 1 stays 0,0,0.
                Assert.Equal(new byte[] { 3, DashProtocol.PROTOCOL_COMMAND_SENDRGB, 1, 2, 3, 0, 0, 0 }, second.Command(DashProtocol.PROTOCOL_COMMAND_SENDRGB));
            }
            finally
            {
                dash.End();
            }
        }

        /// <summary>
        /// The scanner hooks are restored before the fake ports are disposed, so later tests never
        /// reach a disposed port. A folder that cannot be deleted does not fail the run.
        /// </summary>
        public void Dispose()
        {
            ComportScanner.Instance.PortNames = portNames;
            ComportScanner.Instance.OpenPort = openPort;
            foreach (var device in devices)
                device.Dispose();
            try { Directory.Delete(root, true); } catch { }
        }
    }
}
