using System;
using System.IO;
using System.Linq;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.BluetoothHeartRate;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp;
using Xunit;

namespace SimHub.Tests.OutputPlugins
{
    [Collection("DevicesPluginFiles")]
    public class BluetoothHeartRateDeviceTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "BluetoothHeartRateDeviceTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            foreach (var file in Directory.GetFiles(".").Where(f => Path.GetFileName(f).StartsWith(@"PluginsData\Common\Devices")))
                File.Delete(file);
            Directory.Delete(root, true);
        }

        // The monitor from its registry (given as the DLL scan finds it on Windows), added to the devices plugin: the
        // dash heart rate finds it and stays inactive while no monitor is picked (no measurement).
        [Fact]
        public void AddedMonitorIsFoundByTheDashHeartRateWhichWaitsForAMeasurement()
        {
            var manager = new PluginManager(root);
            manager.EnablePlugin(typeof(DevicesPlugin));
            var plugin = manager.GetPlugin<DevicesPlugin>();
            var descriptor = new BluetoothHeartRateDeviceRegistry().GetDevices().Single();
            plugin.DevicesPluginSettings.DeviceDescriptors = plugin.DevicesPluginSettings.DeviceDescriptors.Concat(new[] { descriptor }).ToList();
            var device = plugin.DevicesPluginSettings.AddNewDevice(null, descriptor, null).Result;
            var data = new GameData();
            device.DataUpdate(manager, ref data);

            Assert.Same(device, manager.GetDevice<IBluetoothHeartRateDevice>());
            Assert.False(new HeartRate().IsActive(data));
        }
    }
}
