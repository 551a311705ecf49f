using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArqSerialLib;
using GameReaderCommon;
using SerialDash;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash;
using SimHub.Tests.DataPlugins;
using SimHub.Tests.SerialDash;
using Xunit;

namespace SimHub.Tests.Dash
{
    /// <summary>
    /// The serial dash plugin as PluginManager holds it: it finds its dash on a serial port
    /// stand-in and turns each game data update into the dash's frames.
    /// </summary>
    [Collection("ComportScanner")]
    public class SerialDashPluginTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so no storage is shared between runs; Dispose deletes
        /// it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "SerialDashPluginTests" + Guid.NewGuid().ToString("N"));
        private readonly string currentDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// The scanner is a shared singleton. Its port hooks are saved here and put back in
        /// Dispose, and the collection keeps tests that swap them from running at once.
        /// </summary>
        private readonly Func<string[]> portNames = ComportScanner.Instance.PortNames;
        private readonly Func<string, int, ArqSerial> openPort = ComportScanner.Instance.OpenPort;
        // Only the gear matrix: the LED drivers' settings can't be loaded under Mono (see RGBDriverTests).
        private readonly DashDevice device = new DashDevice { Features = "TUM", Modules = 0, RgbLeds = 0, AdditionalButtons = 0 };
        private PluginManager manager;

        [Fact]
        public void GameDataBecomesTheGearFrameOfTheDash()
        {
            // root becomes the current directory below, so relative GLCDTemplate and OLEDTemplate
            // paths resolve to these empty folders.
            Directory.CreateDirectory(Path.Combine(root, "GLCDTemplate"));
            Directory.CreateDirectory(Path.Combine(root, "OLEDTemplate"));
            Environment.CurrentDirectory = root;
            // The scan offers only the device's port, and every open connects to it, whatever the
            // name or baud rate.
            ComportScanner.Instance.PortNames = () => new[] { device.Port.PortName };
            ComportScanner.Instance.OpenPort = (port, baudRate) => new ArqSerial(device.Port) { ReadTimeout = 5000 };
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(SerialDashPlugin));
            var plugin = manager.GetPlugin<SerialDashPlugin>();
            // The dash connects in the background. Wait up to 10 s for a connected device, then go
            // on and let the frame wait and the assert report a failure.
            var until = DateTime.UtcNow.AddSeconds(10);
            while (plugin.DashController.ConnectedDevices.All(i => i == null) && DateTime.UtcNow < until)
                System.Threading.Thread.Sleep(10);

            // Gear 1 at half the displayed RPM, with the game running, is what the expected matrix
            // below is drawn from.
            var frame = new GameFrame();
            GameFrame.Set(frame, nameof(StatusDataBase.Gear), "1");
            GameFrame.Set(frame, nameof(StatusDataBase.CarSettings_CurrentDisplayedRPMPercent), 50.0);
            var data = new GameData { NewData = frame };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            manager.OnDataUpdated(data);
            // Frames reach the device asynchronously, so wait for the matrix command before
            // reading it.
            device.WaitFor(() => device.Command(DashProtocol.PROTOCOL_COMMAND_SENDLEDMATRIX) != null);

            Assert.Equal(new byte[] { 3, (byte)'M', 3, 0, 0b1111, 1, 0b10001, 0b11001, 0b10001, 0b10001, 0b111001, 1 },
                device.Command(DashProtocol.PROTOCOL_COMMAND_SENDLEDMATRIX));
        }

        public void Dispose()
        {
            // manager is null if the test failed before creating it. The plugin is ended before
            // the port hooks are restored and the device is disposed.
            manager?.End();
            Environment.CurrentDirectory = currentDirectory;
            ComportScanner.Instance.PortNames = portNames;
            ComportScanner.Instance.OpenPort = openPort;
            device.Dispose();
            // A failed cleanup is ignored so it cannot hide the test's own result.
            try { Directory.Delete(root, true); } catch { }
        }
    }
}
