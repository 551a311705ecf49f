using System.Collections.Generic;
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.DeviceExtensions;
using SimHub.Plugins.Devices.Extensions;
using Xunit;

namespace SimHub.Tests.Devices
{
    /// <summary>
    /// A device as the devices plugin holds one: it keeps a brightness setting and counts its updates.
    /// </summary>
    public class BrightnessDevice : DeviceInstance
    {
        /// <summary>
        /// 50 is also what LoadDefaultSettings restores.
        /// </summary>
        public int Brightness = 50;
        public int Updates;

        /// <summary>
        /// Counts the frames that StartUpdate let through to the device.
        /// </summary>
        public override void DataUpdate(PluginManager pluginManager, ref GameData data) => Updates++;
        public override void End() { }
        public override DeviceState GetDeviceState() => DeviceState.Connected;
        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions() { yield break; }
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => new JObject { ["Brightness"] = Brightness };
        public override void SetSettings(JToken settings, bool isDefault) => Brightness = settings.Value<int>("Brightness");
        public override void LoadDefaultSettings() => Brightness = 50;
        public override IEnumerable<DeviceSettingControl> GetSettingsControls() { yield break; }
    }

    public class DeviceSettingsTests
    {
        // The extension filters are set as the plugin sets them at Init (none found here).
        private static DevicesPluginSettings Settings() => new DevicesPluginSettings
        {
            DeviceExtensionsFilters = new List<IDeviceExtensionFilter>(),
            DeviceDescriptors = new List<DeviceDescriptor>
            {
                new DeviceDescriptor { DeviceTypeID = "BrightnessDevice", Name = "Brightness device", MaximumInstances = 1, Factory = () => new BrightnessDevice() }
            }
        };

        [Fact]
        public void AnAddedDeviceIsKeptInTheSavedSettingsAndReadBack()
        {
            var settings = Settings();
            var device = (BrightnessDevice)settings.DeviceDescriptors[0].Factory();
            // The factory only constructs the device; the descriptor link is set here by hand.
            device.DeviceDescriptor = settings.DeviceDescriptors[0];
            device.CustomName = "Wheel";
            device.Brightness = 80;
            device.Enabled = false;

            // A round trip through JSON text, so only what is serialized survives.
            var saved = JsonConvert.SerializeObject(device.ToDeviceSaveSettings());
            var read = (BrightnessDevice)JsonConvert.DeserializeObject<DeviceSaveSettings>(saved).ConvertToInstance(settings);

            Assert.Equal(device.InstanceId, read.InstanceId);
            Assert.Equal("Wheel", read.MainDisplayName);
            Assert.Equal(80, read.Brightness);
            Assert.False(read.Enabled);
            // Read back, the device points at the descriptor instance held in the settings.
            Assert.Same(settings.DeviceDescriptors[0], read.DeviceDescriptor);
        }

        [Fact]
        public void ASavedDeviceOfAnUnknownTypeIsNotCreated()
        {
            var saved = new DeviceSaveSettings { DeviceTypeID = "Gone", Settings = new JObject() };

            // An unknown type id gives null rather than an exception.
            Assert.Null(saved.ConvertToInstance(Settings()));
        }

        [Fact]
        public void DefaultsDoNotCarryTheEnabledState()
        {
            var saved = new DeviceSaveSettings { DeviceTypeID = "BrightnessDevice", Enabled = false, Settings = new JObject { ["Brightness"] = 10 } };

            // As defaults, the saved Enabled false is dropped and the device comes back enabled.
            // Its own settings still apply (Brightness 10).
            var read = saved.ConvertToInstance(Settings(), isDefault: true);

            Assert.True(read.Enabled);
            Assert.Equal(10, ((BrightnessDevice)read).Brightness);
        }

        [Fact]
        public void AFrameReachesOnlyAnEnabledDeviceWhoseMonitorIsOnOrWhichIgnoresIt()
        {
            var data = new GameData();
            var device = new BrightnessDevice();

            // By default a device is held while the monitor is off: it is marked Suspended and
            // DataUpdate is not called.
            device.StartUpdate(null, ref data, monitorIsOff: true);
            Assert.True(device.Suspended);
            Assert.Equal(0, device.Updates);

            device.SuspendWhenMonitorIsOff = false;
            device.StartUpdate(null, ref data, monitorIsOff: true);
            Assert.False(device.Suspended);
            Assert.Equal(1, device.Updates);

            // A disabled device gets no frame even with the monitor on, so Updates stays at 1.
            device.Enabled = false;
            device.StartUpdate(null, ref data, monitorIsOff: false);
            Assert.Equal(1, device.Updates);
        }
    }
}
