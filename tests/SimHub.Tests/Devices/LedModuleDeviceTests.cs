using System.Collections.Generic;
using System.Drawing;
using GameReaderCommon;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub.Plugins;
using SimHub.Tests.DataPlugins;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.DeviceExtensions;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using Xunit;

namespace SimHub.Tests.Devices
{
    /// <summary>
    /// Devices as the devices plugin holds them: found among the known devices by the USB ids of what is connected,
    /// and a LED module device sending its state through its device manager to the LanleLio driver.
    /// </summary>
    public class LedModuleDeviceTests
    {
        // Stands in for the hardware end of a LanleLio LED driver.
        private class HardwareDriver : ILedButtonsDriver
        {
            public bool IsConnected { get; set; } = true;
            public List<LedDeviceState> Sent = new List<LedDeviceState>();
            public bool Cleared;
            /// <summary>
            /// Records every state sent and reports success.
            /// </summary>
            public bool SendLeds(LedDeviceState state, bool forceRefresh) { Sent.Add(state); return true; }
            public void Clear() => Cleared = true;
            public void Dispose() { }
        }

        /// <summary>
        /// It hands back the same HardwareDriver every time, so the tests read what was sent from
        /// manager.Driver.
        /// </summary>
        private class Manager : LedsGenericManager<ILedButtonsDriver>
        {
            public HardwareDriver Driver = new HardwareDriver();
            public override ILedButtonsDriver GetDriver() => Driver;
        }

        /// <summary>
        /// Two default button colors, red then blue, which the first frame sends as the button
        /// state.
        /// </summary>
        private static LedModuleDevice Module(Manager manager) =>
            new LedModuleDevice(new LedModuleSettings("-", "-", "Button box", new[] { Color.Red, Color.Blue }, 2, 0, 0, null, null) { DeviceDriver = manager });

        [Fact]
        public void ADeviceIsFoundAmongTheKnownDevicesByItsUsbIds()
        {
            // Wheel and pedals share a VID and differ by PID. The screen has no USB ids at all.
            var wheel = new DeviceDescriptor { DeviceTypeID = "wheel", Name = "Wheel", MaximumInstances = 1, DetectionDescriptor = new USBRequest(0x04D8, 0xE7FF) };
            var pedals = new DeviceDescriptor { DeviceTypeID = "pedals", Name = "Pedals", MaximumInstances = 1, DetectionDescriptor = new USBRequest(0x04D8, 0x1234) };
            var screen = new DeviceDescriptor { DeviceTypeID = "screen", Name = "Screen", MaximumInstances = 1 };
            var settings = new DevicesPluginSettings { DeviceDescriptors = new List<DeviceDescriptor> { wheel, pedals, screen }, DeviceExtensionsFilters = new List<IDeviceExtensionFilter>() };

            // The unrelated ids match nothing. Only the wheel is connected, and the screen, having
            // no ids, is not offered.
            var found = settings.GetConnectedDescriptors(new[] { new USBRequest(0x1111, 0x2222), new USBRequest(0x04D8, 0xE7FF) });

            Assert.Equal(new[] { wheel }, found);
        }

        [Fact]
        public void AnAddedDeviceIsNoLongerOfferedAsConnected()
        {
            var wheel = new DeviceDescriptor { DeviceTypeID = "wheel", Name = "Wheel", MaximumInstances = 1, DetectionDescriptor = new USBRequest(0x04D8, 0xE7FF) };
            var settings = new DevicesPluginSettings { DeviceDescriptors = new List<DeviceDescriptor> { wheel }, DeviceExtensionsFilters = new List<IDeviceExtensionFilter>() };
            // One wheel instance is already added, and the descriptor allows 1.
            settings.Devices.Add(new BrightnessDevice { DeviceDescriptor = wheel });

            Assert.Empty(settings.GetConnectedDescriptors(new[] { new USBRequest(0x04D8, 0xE7FF) }));
        }

        [Fact]
        public void AModuleBuiltFromOptionsDrivesTheGivenManagerAndRefusesAManagerOfAnotherType()
        {
            var manager = new Manager();
            var options = new LedModuleOptions { DeviceName = "Wheel", ButtonsCount = 2, DefaultButtonsColor = new[] { Color.Red, Color.Blue }, LedDriver = manager, VID = 0x04D8, PID = 0xE7FF };
            var device = new LedModuleDevice(new LedModuleSettings<Manager>(options));
            // A null frame: the module still sends its state.
            GameData data = null;

            device.StartUpdate(null, ref data, monitorIsOff: false);

            Assert.Equal(new[] { Color.Red, Color.Blue }, Assert.Single(manager.Driver.Sent).ButtonsState);
            // The options' VID is passed on to the manager's settings.
            Assert.Equal(0x04D8, manager.LedModuleSettings.VID);
            // Assert.Throws wants exactly System.Exception, so a subclass would fail this check.
            var error = Assert.Throws<System.Exception>(() => new LedModuleSettings<Manager>(new LedModuleOptions { DeviceName = "Wheel", LedDriver = new object() }));
            Assert.Equal("Invalid led driver type", error.Message);
        }

        [Fact]
        public void ALedModuleSendsItsStateToTheLanleLioDriver()
        {
            var manager = new Manager();
            var device = Module(manager);
            GameData data = null;

            device.StartUpdate(null, ref data, monitorIsOff: false);

            var sent = Assert.Single(manager.Driver.Sent);
            Assert.Equal(new[] { Color.Red, Color.Blue }, sent.ButtonsState);
            Assert.Equal(DeviceState.Connected, device.GetDeviceState());
        }

        [Fact]
        public void NothingIsSentWhileDisabledOrHeldForTheMonitorAndEndClearsTheDevice()
        {
            var manager = new Manager();
            var device = Module(manager);
            GameData data = null;

            // Held because the monitor is off, then skipped because disabled: nothing reaches the
            // driver either time.
            device.StartUpdate(null, ref data, monitorIsOff: true);
            device.Enabled = false;
            device.StartUpdate(null, ref data, monitorIsOff: false);
            Assert.Empty(manager.Driver.Sent);
            Assert.Equal(DeviceState.Disabled, device.GetDeviceState());

            device.Enabled = true;
            device.StartUpdate(null, ref data, monitorIsOff: false);
            device.End();
            // Only the one frame after re-enabling was sent, and End then clears the hardware.
            Assert.Single(manager.Driver.Sent);
            Assert.True(manager.Driver.Cleared);
        }

        [Fact]
        public void AHeusinkveldOneModuleLoadingSettingsWithoutLedsKeepsItsLedDriver()
        {
            var device = new LedModuleDevice(new SimHub.Plugins.Devices.Registry.Heusinkveld.HeusinkveldOneLedModuleSettings());
            // The LED driver exists only once the defaults are loaded, so it is read after this.
            device.LoadDefaultSettings();
            var driver = device.ledModuleSettings.LedsDriver;
            try
            {
                // Settings with no LED part must not replace the driver instance.
                device.SetSettings(new Newtonsoft.Json.Linq.JObject(), false);

                Assert.Same(driver, device.ledModuleSettings.LedsDriver);
            }
            finally
            {
                // The profiles follow every data update of the manager until disposed.
                driver.Dispose();
            }
        }

        [Fact]
        public void AModuleKeepingItsLedProfileInItsSettingsLightsItsLedsAndGetsTheProfileBack()
        {
            var root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LedModuleDeviceTests" + System.Guid.NewGuid().ToString("N"));
            var pluginManager = new PluginManager(root);
            pluginManager.EnablePlugin(typeof(PersistantTrackerPlugin));
            var manager = new Manager();
            var device = new LedModuleDevice(new LedModuleSettings<Manager>("Wheel", 2, 0, driver: manager));
            // No driver is given: this module is only used to read the settings back.
            var loaded = new LedModuleDevice(new LedModuleSettings<Manager>("Wheel", 2, 0));
            try
            {
                device.LoadDefaultSettings();
                // With the frame's gear at "3", this container lights both LEDs green.
                device.ledModuleSettings.LedsDriver.Settings.CurrentProfile.LedContainers.Add(new GearContainer { Gear = "3", Color = Color.Green, LedCount = 2 });

                var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
                GameFrame.Set(data, nameof(GameData.GameRunning), true);
                GameFrame.Set(data.NewData, nameof(StatusDataBase.Gear), "3");
                // The manager's update comes before StartUpdate, so the profile has seen gear 3
                // when the module builds its state.
                pluginManager.OnDataUpdated(data);
                device.StartUpdate(null, ref data, monitorIsOff: false);
                // ARGB values are compared because Color equality also compares names: Color.Green
                // is not equal to the same value built from ARGB.
                Assert.Equal(new[] { Color.Green.ToArgb(), Color.Green.ToArgb() }, System.Array.ConvertAll(Assert.Single(manager.Driver.Sent).LedsState, c => c.ToArgb()));

                // GetSettings carries the LED profile, so it comes back through SetSettings.
                loaded.SetSettings(device.GetSettings(false, false), false);
                Assert.Equal("3", Assert.IsType<GearContainer>(Assert.Single(loaded.ledModuleSettings.LedsDriver.Settings.CurrentProfile.LedContainers)).Gear);
            }
            finally
            {
                // The profiles follow every data update of the manager until disposed.
                device.ledModuleSettings.LedsDriver?.Dispose();
                loaded.ledModuleSettings.LedsDriver?.Dispose();
                System.IO.Directory.Delete(root, true);
            }
        }
    }
}
