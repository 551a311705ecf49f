/*
 * Drives an 8x8 LED matrix device. Each DataUpdate asks an RGBMatrixDriver for a frame and sends
 * it through the IFlag manager, or closes the manager when the device should not run. Settings are
 * stored as the matrix driver's own JSON, wrapped in a private DriverSettings object, and are
 * restored by rebuilding the driver. LedsDriver must be created by SetSettings or
 * LoadDefaultSettings before DataUpdate or GetSettings runs.
 */
using LanleLio.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.CommonDevices.UI;
using System.Collections.Generic;
using System.Security.Policy;
using System.Windows.Media.Media3D;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.CommonDevices
{
    public class SymProjectsIFlagDevice : SimHub.Plugins.Devices.DeviceInstance
    {
        /// <summary>
        /// One manager serves the device for its lifetime; it is closed while the device should not
        /// run and disposed in End.
        /// </summary>
        private SymProjectsIFlagManager SymProjectsIFlagManager = new();

        #region device content
        private SimHub.Plugins.DataPlugins.RGBMatrixDriver.RGBMatrixDriver ledsDriver;
        /// <summary>
        /// Excluded from JSON because settings are saved through DriverSettings instead of by
        /// serializing the driver itself.
        /// </summary>
        [JsonIgnore]
        public SimHub.Plugins.DataPlugins.RGBMatrixDriver.RGBMatrixDriver LedsDriver { get => ledsDriver; set => this.SetValueAndEvent(ref ledsDriver, value); }
        #endregion

        /// <summary>
        /// Any state other than a connected manager is reported as Scanning.
        /// </summary>
        public override SimHub.Plugins.Devices.DeviceState GetDeviceState()
        {
            return SymProjectsIFlagManager?.IsConnected() == true
                ? SimHub.Plugins.Devices.DeviceState.Connected
                : SimHub.Plugins.Devices.DeviceState.Scanning;
        }

        #region Device
        public override void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data)
        {
            if (ShouldBeRunning())
            {
                // Requests the driver's result with 0 and normal rotation, then passes the colour
                // array straight to the manager.
                SymProjectsIFlagManager.Display(LedsDriver.GetResult(0, DataPlugins.RGBMatrixDriver.Settings.Rotation.Normal));
            }
            else
            {
                SymProjectsIFlagManager.Close();
            }
        }

        public override void End()
        {
            SymProjectsIFlagManager.Dispose();
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        /// <summary>
        /// The stored shape is an object whose single field holds the driver's settings token;
        /// SetSettings reads back exactly this shape.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            return JToken.FromObject(new DriverSettings()
            {
                RGBMatrixDriverSettings = LedsDriver.GetSettingsJToken()
            });
        }

        public override IEnumerable<SimHub.Plugins.Devices.DeviceSettingControl> GetSettingsControls()
        {
            // The matrix view binds directly to the live driver, and SymProjectsIFlagUI casts its
            // DataContext back to that driver.
            yield return new SimHub.Plugins.Devices.DeviceSettingControl(new SymProjectsIFlagUI { DataContext = LedsDriver }, 0, "Matrix");
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
            // Deserializes the wrapper and builds a new Matrix8x8 driver from the saved token; the
            // previous driver instance is dropped.
            var driver = settings.ToObject<DriverSettings>();
            LedsDriver = new DataPlugins.RGBMatrixDriver.RGBMatrixDriver(driver.RGBMatrixDriverSettings, DataPlugins.RGBMatrixDriver.DeviceKind.Matrix8x8);
            // The driver can query the device's ShouldBeRunning state through this callback
            // whenever it needs to.
            LedsDriver.SetEnabledCallback(() => ShouldBeRunning());
        }
        public override void LoadDefaultSettings()
        {
            // Passes null settings, so a new driver is built with its own defaults.
            LedsDriver = new DataPlugins.RGBMatrixDriver.RGBMatrixDriver(null, DataPlugins.RGBMatrixDriver.DeviceKind.Matrix8x8);
            LedsDriver.SetEnabledCallback(() => ShouldBeRunning());
        }
        #endregion Device

        /// <summary>
        /// Exists only to give the saved JSON a named field for the driver's token.
        /// </summary>
        private class DriverSettings
        {
            public JToken RGBMatrixDriverSettings;
        }
    }
}
