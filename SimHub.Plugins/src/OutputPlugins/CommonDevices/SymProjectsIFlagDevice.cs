/*
 * Device instance for the SymProjects IFlag, an 8x8 RGB matrix. Each running update renders a
 * frame from LedsDriver and sends it to the IFlag manager; otherwise the manager is closed.
 * Settings are stored as the driver's own JToken inside a small wrapper. LedsDriver is rebuilt on
 * every settings load and must exist before DataUpdate, GetSettings or the settings UI use it.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices
{
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using SimHub.Plugins.Devices;
    using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
    using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
    using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
    using SimHub.Plugins.ProfilesCommon;
    using SimHub.Plugins.UI;
    using SimHub.Plugins.OutputPlugins.CommonDevices.UI;

    using GameReaderCommon;

    public class SymProjectsIFlagDevice : DeviceInstance
    {
        private RGBMatrixDriver _LedsDriver;

        /// <summary>
        /// Excluded from JSON; the driver's state is saved through GetSettings instead.
        /// </summary>
        [JsonIgnore]
        public RGBMatrixDriver LedsDriver
        {
            get => _LedsDriver;
            set
            {
                if (Equals(_LedsDriver, value))
                    return;

                _LedsDriver = value;
                OnPropertyChanged();
            }
        }

        private SymProjectsIFlagManager SymProjectsIFlagManager = new SymProjectsIFlagManager();

        /// <summary>
        /// Connected only when the manager reports it; any other case reads as Scanning.
        /// </summary>
        public override DeviceState GetDeviceState() => (SymProjectsIFlagManager?.IsConnected() ?? false)
            ? DeviceState.Connected
            : DeviceState.Scanning;

        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            if (ShouldBeRunning())
            {
                // Renders with index 0 and normal rotation and sends the result each update.
                SymProjectsIFlagManager.Display(LedsDriver.GetResult(0, Rotation.Normal));

                return;
            }

            // Reached only when the device should not run.
            SymProjectsIFlagManager.Close();
        }

        public override void End() => SymProjectsIFlagManager.Dispose();

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        /// <summary>
        /// Wrapper whose single field names the stored key for the driver's settings.
        /// </summary>
        private class DriverSettings
        {
            public JToken RGBMatrixDriverSettings;
        }

        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => JToken.FromObject(new DriverSettings()
        {
            RGBMatrixDriverSettings = LedsDriver.GetSettingsJToken()
        });

        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(
                new SymProjectsIFlagUI()
                {
                    DataContext = LedsDriver
                }, 0, "Matrix", DeviceSettingControlKind.None);
        }

        /// <summary>
        /// Builds a fresh driver from the stored settings for an 8x8 matrix. Any previous driver is
        /// replaced, not updated.
        /// </summary>
        public override void SetSettings(JToken settings, bool isDefault)
        {
            var driverSettings = settings.ToObject<DriverSettings>();

            LedsDriver = new RGBMatrixDriver(driverSettings.RGBMatrixDriverSettings, DeviceKind.Matrix8x8);
            // Lets the driver query the device's running state through this callback.
            LedsDriver.SetEnabledCallback(() => ShouldBeRunning());
        }

        public override void LoadDefaultSettings()
        {
            // Default settings build the driver from null settings with the same matrix kind and
            // callback.
            LedsDriver = new RGBMatrixDriver(null, DeviceKind.Matrix8x8);
            LedsDriver.SetEnabledCallback(() => ShouldBeRunning());
        }
    }
}
