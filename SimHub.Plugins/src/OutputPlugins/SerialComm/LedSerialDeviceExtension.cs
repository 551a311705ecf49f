// Stand-in for the device part that sends the user's custom serial messages over the LED device's port: no message format
// is in the repo (SerialDataMessage and LedSerialDeviceExtensionSetting hold nothing), so it keeps its settings and sends nothing.
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.SerialComm
{
    public class LedSerialDeviceExtension : CompositableDeviceInstance
    {
        private readonly Func<object> driverProvider;
        private readonly LedSerialDeviceExtensionSetting shippedSettings;
        private readonly bool editableMessagesEnabled;
        private LedSerialDeviceExtensionSetting settings;

        /// <summary>
        /// One flag drives both switches here. The driver is looked up again on every call, so the
        /// state follows driver changes on the LED device.
        /// </summary>
        public LedSerialDeviceExtension(LedModuleDevice ledDevice, LedSerialDeviceExtensionSetting settings = null, bool editableMessagesEnabled = true)
            : this(() => ledDevice?.ledModuleSettings?.DeviceDriver?.GetDriverInstance(), settings, editableMessagesEnabled, editableMessagesEnabled)
        {
        }

        public LedSerialDeviceExtension(Func<object> driverProvider, LedSerialDeviceExtensionSetting settings, bool customUserMessagesEnabled, bool editableMessagesEnabled)
        {
            this.driverProvider = driverProvider;
            this.shippedSettings = settings;
            // Messages are editable only when both flags are on.
            this.editableMessagesEnabled = editableMessagesEnabled && customUserMessagesEnabled;
            // With no shipped settings, the extension starts from empty ones, so settings is never
            // null.
            this.settings = settings ?? new LedSerialDeviceExtensionSetting();
        }

        public override string CompositeLabel => "Serial messages";
        public override string CompositeCode => "SerialData";

        public override void DataUpdate(PluginManager pluginManager, ref GameData data) { }

        public override void End() { }

        /// <summary>
        /// Connected exactly while the driver gives an instance, and Scanning otherwise.
        /// </summary>
        public override DeviceState GetDeviceState() => driverProvider() != null ? DeviceState.Connected : DeviceState.Scanning;

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions() { yield break; }

        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => JToken.FromObject(settings);

        /// <summary>
        /// Messages shipped in the device definition are not editable: they are kept over any saved settings.
        /// </summary>
        public override void SetSettings(JToken settings, bool isDefault)
        {
            // When messages are not editable, the given token is ignored and the current settings
            // stay. A null token gives empty settings.
            if (editableMessagesEnabled)
            {
                this.settings = settings?.ToObject<LedSerialDeviceExtensionSetting>() ?? new LedSerialDeviceExtensionSetting();
            }
        }

        /// <summary>
        /// The defaults are the shipped settings, or empty ones when none were given.
        /// </summary>
        public override void LoadDefaultSettings() => settings = shippedSettings ?? new LedSerialDeviceExtensionSetting();

        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            if (editableMessagesEnabled)
            {
                // The editor is offered only when messages are editable.
                yield return new DeviceSettingControl(new CustomSerialProtocolEditor { CustomSerialSettingsBase = settings }, 200, "Serial messages", DeviceSettingControlKind.None);
            }
        }
    }
}
