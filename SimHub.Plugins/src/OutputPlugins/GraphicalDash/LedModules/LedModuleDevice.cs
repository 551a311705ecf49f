using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SerialDash;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    /// <summary>
    /// A LED/button module added in the devices plugin, alone or inside a composite device: each frame its settings send
    /// the module's state to the device manager (ILedDeviceManager), which drives the hardware.
    /// </summary>
    public class LedModuleDevice : CompositableDeviceInstance
    {
        public LedModuleSettings ledModuleSettings;

        public LedModuleDevice(LedModuleSettings ledSettings)
        {
            ledModuleSettings = ledSettings;
            ledSettings.ParentDevice = this;
        }

        public override string CompositeLabel => "LEDs";

        public override bool Enabled
        {
            get => base.Enabled;
            set { base.Enabled = value; ledModuleSettings.IsEnabled = value; }
        }

        public override string CompositeCode => "Leds";

        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            ledModuleSettings.Display(false);
        }

        public override void End()
        {
            if (!sharedConnection) ledModuleSettings.DeviceDriver?.Close();
        }

        public override DeviceState GetDeviceState()
        {
            if (!Enabled)
                return DeviceState.Disabled;
            return ledModuleSettings.DeviceDriver?.IsConnected() == true ? DeviceState.Connected : DeviceState.Scanning;
        }

        private bool sharedConnection;

        /// <summary>
        /// The port is shared with the composite's connection device, which closes it when it ends (after the other parts).
        /// </summary>
        public void UseSharedConnection() => sharedConnection = true;

        public DeviceState CurrentDeviceState => GetDeviceState();

        /// <summary>The serial number the module's driver knows, when it reports serial numbers.</summary>
        public string GetSerialNumber() => ledModuleSettings.SerialNumbers.FirstOrDefault();

        public void ResetDetection() => ledModuleSettings.DeviceDriver?.ResetDetection();

        public override USBRequest GetDetectionDescriptor()
        {
            return ledModuleSettings.VID.HasValue && ledModuleSettings.PID.HasValue ? new USBRequest(ledModuleSettings.VID.Value, ledModuleSettings.PID.Value) : null;
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            return JToken.FromObject(ledModuleSettings.GetSettings(forTemplate));
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
            ledModuleSettings.SetSettings(settings?.ToObject<Dictionary<string, JToken>>() ?? new Dictionary<string, JToken>(), isDefault);
        }

        public override void LoadDefaultSettings()
        {
            ledModuleSettings.LoadDefaults();
        }

        /// <summary>
        /// The LED module screen (UI/LedModule.xaml) edits the LED profiles of the RGB driver; none until it is built.
        /// </summary>
        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(new UI.LedbuttonsModule { Settings = ledModuleSettings, LedsEditor = ledModuleSettings.LedsDriver }, 0, "LEDs", DeviceSettingControlKind.None);
        }

        internal override void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e)
        {
            ledModuleSettings.SerialPortCanBeScanned(sender, e);
        }
    }
}
