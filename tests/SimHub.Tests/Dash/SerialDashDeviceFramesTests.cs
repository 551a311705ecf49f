using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ArqSerialLib;
using SerialDash;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Tests.SerialDash;
using SimHub.Tests.SimHubPlugins;
using Xunit;

namespace SimHub.Tests.Dash
{
    /// <summary>
    /// The serial dash outputs on dash stand-ins at the end of a serial port: a graphical LCD
    /// template filled from the game data, the motors table and the gear matrix.
    /// </summary>
    [Collection("ComportScanner")]
    public class SerialDashDeviceFramesTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "SerialDashDeviceFramesTests" + Guid.NewGuid().ToString("N"));
        private readonly List<DashDevice> devices = new List<DashDevice>();
        /// <summary>
        /// Saved so Dispose can put the shared scanner hooks back after Connect replaces them.
        /// </summary>
        private readonly Func<string[]> portNames = ComportScanner.Instance.PortNames;
        private readonly Func<string, int, ArqSerial> openPort = ComportScanner.Instance.OpenPort;
        private readonly List<MultipleSerialDashController> dashes = new List<MultipleSerialDashController>();

        private MultipleSerialDashController Connect(List<DashSettings> settings, params DashDevice[] plugged)
        {
            devices.AddRange(plugged);
            ComportScanner.Instance.PortNames = () => devices.Select(i => i.Port.PortName).ToArray();
            ComportScanner.Instance.OpenPort = (port, baudRate) => new ArqSerial(devices.First(i => i.Port.PortName == port).Port) { ReadTimeout = 5000 };
            var dash = new MultipleSerialDashController(settings);
            dashes.Add(dash);
            dash.Init();
            // Waits up to 10 s for every plugged device to connect before the test goes on.
            var until = DateTime.UtcNow.AddSeconds(10);
            while (dash.ConnectedDevices.Count(i => i != null) < plugged.Length && DateTime.UtcNow < until)
                System.Threading.Thread.Sleep(10);
            Assert.Equal(plugged.Length, dash.ConnectedDevices.Count(i => i != null));
            return dash;
        }

        [Fact]
        public void GameDataBecomesTheGraphicalLcdFrame()
        {
            Directory.CreateDirectory(root);
            var file = Path.Combine(root, "part1.ini");
            File.WriteAllText(file, "[offset_1]\nX=10\nY=0\n[text_speed]\nTEXT=[RecordingPlugin.Speed]\nX=2\nY=3\n");
            var manager = new PluginManager(root);
            manager.EnablePlugin(typeof(RecordingPlugin));
            manager.GetPlugin<RecordingPlugin>().Speed = 123;
            var device = new DashDevice { Features = "TUK" };
            var dash = Connect(new List<DashSettings> { new DashSettings { displayModules = 999, RgbLeds = 999 } }, device);

            var data = new LcdData();
            new GLCDTemplateParser(file, manager).Execute(data, manager);
            dash.GraphLcdData[0] = data;
            dash.Send(null);
            // Three LCD commands are expected: clear, print and display.
            device.WaitFor(() => device.LcdCommands().Count == 3);

            // x is 12, the offset's 10 plus the text's 2, and y is 3. The text goes out as ASCII
            // ending in a zero byte.
            var expected = new List<byte> { 3, DashProtocol.PROTOCOL_COMMAND_NOKIALCD, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_PRINT, 0, 12, 3, 1, 1, 1, 0, 0 };
            expected.AddRange(Encoding.ASCII.GetBytes("123"));
            expected.Add(0);
            var lcd = device.LcdCommands();
            Assert.Equal(new[] { DashProtocol.PROTOCOL_COMMAND_NOKIALCD_CLEAR, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_PRINT, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_DISPLAY }, lcd.Select(i => i[2]));
            Assert.Equal(expected.ToArray(), lcd[1]);
        }

        [Fact]
        public void WindChannelsTakeTheirMotorsAndTheOthersVibrate()
        {
            var first = new DashDevice { Name = "A", UniqueId = "A1", Features = "TUV", Motors = 2 };
            var second = new DashDevice { Name = "B", UniqueId = "B1", Features = "TUV", Motors = 2 };
            var dash = Connect(new List<DashSettings>
            {
                new DashSettings { deviceName = "A", deviceUniqueId = "A1", Motors = 1 },
                new DashSettings { deviceName = "B", deviceUniqueId = "B1", Motors = 2 },
            }, first, second);

            // Motor 1 is the first motor of A (A takes one), motors 2 and 3 are those of B.
            dash.SetMotorOutputs(new int?[] { null, 200, null }, new[] { 10, 20, 30 });
            dash.Send(null);
            Func<DashDevice, byte[]> motors = d => d.Commands.FirstOrDefault(i => i[1] == DashProtocol.PROTOCOL_COMMAND_MOTORS && i[2] == DashProtocol.PROTOCOL_COMMAND_MOTORS_SENDDATA);
            first.WaitFor(() => motors(first) != null);
            second.WaitFor(() => motors(second) != null);

            // A is set to one motor, so its first motor takes vibration 10 and its second stays 0.
            // B's first motor takes the wind value 200 in place of vibration 20.
            Assert.Equal(new byte[] { 3, (byte)'V', (byte)'S', 10, 0 }, motors(first));
            Assert.Equal(new byte[] { 3, (byte)'V', (byte)'S', 200, 30 }, motors(second));
        }

        [Fact]
        public void GearAndRpmShapeAreDrawnOnTheGearMatrix()
        {
            var device = new DashDevice { Features = "TUM" };
            var dash = Connect(new List<DashSettings> { new DashSettings { displayModules = 999 } }, device);

            // Rotations and intensity go out as bytes 3 and 4 of the matrix command.
            dash.MatrixRotations = 3;
            dash.MatrixIntensity = 5;
            dash.MatrixClear();
            dash.MatrixPrint(2, 2, "1");
            // Half of the 22 border steps: the left column (8) and three of the top row.
            dash.DrawShape(DashFonts.MATRIX_SHAPE_RPM, 0.5f, 0, 0);
            dash.Send(null);
            device.WaitFor(() => device.Command(DashProtocol.PROTOCOL_COMMAND_SENDLEDMATRIX) != null);

            // Each later byte is one of the 8 rows, with bit 0 as the left column. Bit 0 in every
            // row is the left column, and row 0's 0b1111 adds three cells of the top row.
            Assert.Equal(new byte[] { 3, (byte)'M', 3, 5, 0b1111, 1, 0b10001, 0b11001, 0b10001, 0b10001, 0b111001, 1 },
                device.Command(DashProtocol.PROTOCOL_COMMAND_SENDLEDMATRIX));
        }

        public void Dispose()
        {
            foreach (var dash in dashes)
                dash.End();
            ComportScanner.Instance.PortNames = portNames;
            ComportScanner.Instance.OpenPort = openPort;
            foreach (var device in devices)
                device.Dispose();
            try { Directory.Delete(root, true); } catch { }
        }
    }
}
