using System;
using System.IO;
using System.Linq;
using SimHub.Plugins;
using SimHub.Plugins.Devices;
using Xunit;

namespace SimHub.Tests.Devices
{
    /// <summary>
    /// The devices plugin as PluginManager starts it; the plugin keeps its device index and device files
    /// under the working folder (PluginsData\Common\Devices...), which each test clears.
    /// </summary>
    [Collection("DevicesPluginFiles")]
    public class DevicesPluginTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "DevicesPluginTests" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Static and shared by every plugin these tests start. It allows one instance.
        /// </summary>
        private static readonly DeviceDescriptor Descriptor = new DeviceDescriptor
        {
            DeviceTypeID = "BrightnessDevice", Name = "Brightness device", MaximumInstances = 1, Factory = () => new BrightnessDevice()
        };

        /// <summary>
        /// The device files live in the working folder, not under root. They are cleared before and
        /// after each test so none carries over.
        /// </summary>
        public DevicesPluginTests() => ClearDeviceFiles();

        public void Dispose()
        {
            ClearDeviceFiles();
            Directory.Delete(root, true);
        }

        private static void ClearDeviceFiles()
        {
            // Path.GetFileName keeps backslashes only where they are not directory separators. On
            // such a system this matches device files written flat into the working folder.
            foreach (var file in Directory.GetFiles(".").Where(f => Path.GetFileName(f).StartsWith(@"PluginsData\Common\Devices")))
                File.Delete(file);
        }

        private DevicesPlugin StartPlugin(string name)
        {
            // Each start gets a fresh root but shares the working folder's device files. That is
            // how a later start reads what an earlier one saved.
            var manager = new PluginManager(Path.Combine(root, name));
            manager.EnablePlugin(typeof(DevicesPlugin));
            var plugin = manager.GetPlugin<DevicesPlugin>();
            // Descriptor is added after Init has run, so Init's own read of the devices does not
            // know this type.
            plugin.DevicesPluginSettings.DeviceDescriptors = plugin.DevicesPluginSettings.DeviceDescriptors.Concat(new[] { Descriptor }).ToList();
            return plugin;
        }

        [Fact]
        public void AnAddedDeviceIsKeptInThePluginsSavedSettingsAndReadBack()
        {
            var plugin = StartPlugin("first");
            var device = (BrightnessDevice)plugin.DevicesPluginSettings.AddNewDevice(null, Descriptor, d => d.CustomName = "Wheel").Result;
            device.Brightness = 80;
            plugin.SaveSettings();

            var next = StartPlugin("second");
            // The devices are read again now that the type is registered.
            next.LoadDevices();

            var read = Assert.IsType<BrightnessDevice>(next.GetDevices().Single());
            Assert.Equal(device.InstanceId, read.InstanceId);
            Assert.Equal("Wheel", read.MainDisplayName);
            Assert.Equal(80, read.Brightness);
            // The loaded device is also the one PluginManager hands out by type.
            Assert.Same(read, next.PluginManager.GetDevice<BrightnessDevice>());
        }

        [Fact]
        public void ADeviceOfATypeUnknownAtStartSurvivesTheNextSave()
        {
            var plugin = StartPlugin("first");
            var device = plugin.DevicesPluginSettings.AddNewDevice(null, Descriptor, null).Result;
            plugin.SaveSettings();

            // Its type is registered only after Init read the index: the device is kept aside, not dropped.
            var unaware = StartPlugin("second");
            Assert.Empty(unaware.GetDevices());
            // This save, made without knowing the type, must still write the kept-aside device.
            unaware.SaveSettings();

            var next = StartPlugin("third");
            next.LoadDevices();
            Assert.Equal(device.InstanceId, next.GetDevices().Single().InstanceId);
        }
    }
}
