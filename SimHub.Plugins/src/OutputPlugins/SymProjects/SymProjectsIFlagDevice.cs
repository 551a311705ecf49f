/*
 * Drives an 8x8 RGB flag matrix by asking an RGBMatrixDriver for a rendered frame on each game
 * data update and passing it to a SymProjectsIFlagManager. When the device should not run, it
 * closes the manager instead. Either SetSettings or LoadDefaultSettings must create LedsDriver
 * before DataUpdate, GetSettings or GetSettingsControls is called, because those methods use it
 * without a null check. The driver's own settings are stored as a nested JToken inside the private
 * DriverSettings wrapper.
 */
using System.Collections.Generic;
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.SymProjects.Devices;
using SimHub.Plugins.OutputPlugins.SymProjects.UI;

namespace SimHub.Plugins.OutputPlugins.SymProjects {
    public class SymProjectsIFlagDevice : DeviceInstance {
        private DataPlugins.RGBMatrixDriver.RGBMatrixDriver _LedsDriver;

        private readonly SymProjectsIFlagManager SymProjectsIFlagManager = new SymProjectsIFlagManager();

        public override DeviceState GetDeviceState() {
            return SymProjectsIFlagManager?.IsConnected() == true ? DeviceState.Connected : DeviceState.Scanning;
        }
        /// <summary>
        /// Left out of JSON because the driver is saved through GetSettings as its own settings
        /// token.
        /// </summary>
        [JsonIgnore]
        public DataPlugins.RGBMatrixDriver.RGBMatrixDriver LedsDriver {
            get { return _LedsDriver; }
            set {
                if (Equals(_LedsDriver, value)) return;
                _LedsDriver = value;
                OnPropertyChanged();
            }
        }

        public override void DataUpdate(PluginManager pluginManager, ref GameData data) {
            if (ShouldBeRunning()) {
                // Requests frame index 0 at normal rotation on every update while running.
                SymProjectsIFlagManager.Display(LedsDriver.GetResult(0, DataPlugins.RGBMatrixDriver.Settings.Rotation.Normal));
            }
            else {
                SymProjectsIFlagManager.Close();
            }
        }

        public override void End() {
            SymProjectsIFlagManager.Dispose();
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions() {
            yield break;
        }

        public override JToken GetSettings(bool forTemplate) {
            // Wraps the driver's serialized settings so that SetSettings can read them back in the
            // same shape.
            return JToken.FromObject(new DriverSettings {
                RGBMatrixDriverSettings = LedsDriver.GetSettingsJToken()
            });
        }

        public override IEnumerable<DeviceSettingControl> GetSettingsControls() {
            yield return new DeviceSettingControl(new SymProjectsIFlagUI {
                DataContext = LedsDriver
            }, 0, "Matrix");
        }

        public override void SetSettings(JToken settings, bool isDefault) {
            var deviceSettings = settings.ToObject<DriverSettings>();
            // Builds a new driver from the saved token for an 8x8 matrix, so the UI bound to an
            // older driver instance no longer reflects this one.
            LedsDriver = new DataPlugins.RGBMatrixDriver.RGBMatrixDriver(deviceSettings.RGBMatrixDriverSettings,
                DeviceKind.Matrix8x8,
                false);
            // Each new driver needs the callback registered again, so that it follows this
            // device's running state.
            LedsDriver.SetEnabledCallback(() => ShouldBeRunning());
        }

        public override void LoadDefaultSettings() {
            // Passing null settings creates the driver with its defaults.
            LedsDriver = new DataPlugins.RGBMatrixDriver.RGBMatrixDriver(null, DeviceKind.Matrix8x8, false);
            LedsDriver.SetEnabledCallback(() => ShouldBeRunning());
        }

        /// <summary>
        /// Sets the JSON shape of the persisted settings, which is a single field holding the
        /// driver's settings.
        /// </summary>
        private class DriverSettings {
            public JToken RGBMatrixDriverSettings;
        }
    }
}
