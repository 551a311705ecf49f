// Written for SimHub.Plugins: the heart rate monitor device that BluetoothHeartRateDeviceRegistry creates and
// that the dash "Heart rate" value finds (PluginManager.GetDevice<IBluetoothHeartRateDevice>); no file declared it.
using System;
using System.Collections.Generic;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SimHub.Bluetooth;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.OutputPlugins.BluetoothHeartRate
{
    /// <summary>
    /// Connects to the picked Bluetooth LE heart rate monitor and keeps its last measurement.
    /// </summary>
    public class BluetoothHeartRateDevice : DeviceInstance, IBluetoothHeartRateDevice
    {
        private HRMonitorDevice monitor;

        public BluetoothHeartRateSettings Settings { get; private set; } = new BluetoothHeartRateSettings();

        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // A new pick (or none) replaces the connection to the former monitor.
            var address = Enabled ? Settings.Device?.BluetoothAdress : null;
            if (monitor?.Address != address)
            {
                monitor?.Dispose();
                monitor = address == null ? null : new HRMonitorDevice(address.Value);
            }
            Settings.LastHRMeasurement = monitor?.LastReading;
        }

        public HeartRateMeasurement GetLastMeasurement() => Settings.LastHRMeasurement;

        /// <summary>
        /// Nothing in the repo calls it or shows its formula.
        /// </summary>
        public double GetBloodPressureSimulation() => throw new NotSupportedException("No blood pressure simulation is defined.");

        public override void End()
        {
            monitor?.Dispose();
            monitor = null;
        }

        public override DeviceState GetDeviceState()
        {
            if (monitor?.Connected == true) return DeviceState.Connected;
            return DeviceState.Scanning;
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => JToken.FromObject(Settings);

        public override void SetSettings(JToken settings, bool isDefault)
        {
            Settings = settings?.ToObject<BluetoothHeartRateSettings>() ?? new BluetoothHeartRateSettings();
        }

        public override void LoadDefaultSettings()
        {
            Settings = new BluetoothHeartRateSettings();
        }

        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(new BluetoothHeartRateDeviceControl
            {
                BluetoothHeartRateSettings = Settings,
            }, 0, "Heart rate monitor", DeviceSettingControlKind.None, false);
        }
    }
}
