/*
 * Device instance that hosts a ShakeITV3PluginDevice<T> and passes the device lifecycle on to it.
 * LoadDefaultSettings and SetSettings each build a new plugin on the UI dispatcher. They
 * initialise it with either no settings or the given JSON. The other members then read from that
 * plugin or forward calls to it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.Devices;
using System.Collections.Generic;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device
{
    class ShakeItV3DeviceInstance<T> : DeviceInstance where T: IDeviceOutputManager, new()
    {
        ShakeITV3PluginDevice<T> shakeITV3PluginBase;

        public override void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data)
        {
            // Does nothing until a plugin has been created, and passes the ShouldBeRunning result
            // along with the game data.
            this.shakeITV3PluginBase?.DataUpdate(pluginManager, ref data, ShouldBeRunning());
        }

        public override void End()
        {
            this.shakeITV3PluginBase?.End(PluginManager.Instance);
        }

        public override DeviceState GetDeviceState()
        {
            // A missing Output counts as not connected, so the device reports Scanning.
            if (shakeITV3PluginBase.Output?.IsConnected != true)
                return DeviceState.Scanning;
            return DeviceState.Connected;
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            return shakeITV3PluginBase.GetDynamicButtonActions();
        }

        public override JToken GetSettings(bool forTemplate)
        {
            // Serialises the plugin's whole Settings object, whatever the value of forTemplate.
            return JToken.FromObject(shakeITV3PluginBase.Settings);
        }


        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(new ShakeItV3SettingsEffectsProfile() { ShakeItSettings = this.shakeITV3PluginBase.Settings }, 0, "ShakeIt", isAssociatedToDevice:true);
            // Because this is an iterator, the line runs only when the caller asks for the element
            // after the settings control, so calling the method alone does not start InitTimer.
            shakeITV3PluginBase.InitTimer();
        }

        public override void LoadDefaultSettings()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Each call replaces the previous plugin instance rather than reusing it.
                shakeITV3PluginBase = new ShakeITV3PluginDevice<T>("Test", "TEst", true);
                this.shakeITV3PluginBase.Init(PluginManager.Instance, null);

            });
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                shakeITV3PluginBase = new ShakeITV3PluginDevice<T>("Test", "TEst", true);
                this.shakeITV3PluginBase.Init(PluginManager.Instance, settings);

            });
        }
    }
}
