/*
 * Adapts a ShakeIt V3 plugin device to the composite device framework under the Haptics group.
 * Each instance owns one plugin device, which is rebuilt on the UI dispatcher whenever default or
 * saved settings are loaded. Data updates, shutdown and settings serialization are forwarded to
 * that plugin, and connection state comes from its output manager. The settings UI consists of an
 * effects tab, a controls tab and whatever controls the output manager supplies. A small subclass
 * exposes the plugin base as a sub-plugin whose settings control is always visible.
 */
using GameReaderCommon;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.Devices;
using System.Collections.Generic;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device
{
    class ShakeItV3DeviceInstance<TOutputManager, TSettings> : CompositableDeviceInstance where TOutputManager: class, IDeviceOutputManager, new() where TSettings : ShakeItDeviceSettings<TOutputManager>, new()
    {
        /// <summary>
        /// Null until LoadDefaultSettings or SetSettings runs. The members that use ?. tolerate
        /// that, but the others require the plugin to exist.
        /// </summary>
        ShakeITV3PluginDevice<TOutputManager, TSettings> shakeITV3PluginBase;

        public ShakeITV3PluginDevice<TOutputManager, TSettings> GetDevice()
        {
            return shakeITV3PluginBase;
        }

        public override string CompositeCode => "Haptics";
        public override string CompositeLabel => "Haptics";

        public ShakeItV3DeviceInstance() { }
        public override bool IsConnected => GetDeviceState() == DeviceState.Connected;
        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            shakeITV3PluginBase?.DataUpdate(pluginManager, ref data, ShouldBeRunning());
        }
        public override void End()
        {
            shakeITV3PluginBase?.End(PluginManager.Instance);
        }
        public override DeviceState GetDeviceState()
        {
            // A missing plugin, a missing output or a disconnected output all report Scanning.
            return shakeITV3PluginBase?.Output?.IsConnected == true ? DeviceState.Connected : DeviceState.Scanning;
        }
        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            return shakeITV3PluginBase.GetDynamicButtonActions();
        }
        public override Newtonsoft.Json.Linq.JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            // Both flags are ignored, so template, default and normal exports serialize the same
            // settings object.
            return Newtonsoft.Json.Linq.JToken.FromObject(shakeITV3PluginBase.Settings);
        }

        /// <summary>
        /// As an iterator, none of this runs until enumerated, and InitTimer runs only after the
        /// caller has consumed every control. Settings must be a TSettings, or the as cast yields
        /// null and reading DeviceControlsSettings throws.
        /// </summary>
        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(new ShakeItV3SettingsEffectsProfile
            {
                ShakeItSettings = shakeITV3PluginBase.Settings
            }
            , 0, "Effects", DeviceSettingControlKind.None, true);

            yield return new DeviceSettingControl(new Device.UI.ShakeItDeviceControlsUI
            {
                ShakeItDeviceControlsSettings = (shakeITV3PluginBase.Settings as TSettings).DeviceControlsSettings
            }
            , 9999, "Controls", DeviceSettingControlKind.Controls, true);
            foreach(DeviceSettingControl control in shakeITV3PluginBase.Output.GetSettingsControls())
            {
                yield return control;
            }
            shakeITV3PluginBase.InitTimer();
        }

        public override void LoadDefaultSettings()
        {
            // Invoke blocks until the dispatcher has built the plugin, so the field is set when
            // this returns. SetSettings follows the same steps with saved settings; both replace
            // the plugin instead of updating it.
            var dispatcher = Application.Current.Dispatcher;
            dispatcher.Invoke(()=> {
                shakeITV3PluginBase = new ShakeITV3PluginDevice<TOutputManager, TSettings>("Test", "TEst", true);
                shakeITV3PluginBase.Init(PluginManager.Instance, null);
            
                shakeITV3PluginBase.Settings.Init();
            });

        }

        public override void SetSettings(Newtonsoft.Json.Linq.JToken settings, bool isDefault)
        {
            var dispatcher = Application.Current.Dispatcher;
            dispatcher.Invoke(() => {
                shakeITV3PluginBase = new ShakeITV3PluginDevice<TOutputManager, TSettings>("Test", "TEst", true);
                shakeITV3PluginBase.Init(PluginManager.Instance, settings);
            
                shakeITV3PluginBase.Settings.Init();
            });
        }
        
    }
    

    public class ShakeITV3PluginDevice<T, TSettings> : ShakeITV3PluginBase<T, TSettings>, ISubPlugin where T : IDeviceOutputManager, new() where TSettings : ShakeItDeviceSettings<T>, new()
    {
        public ShakeITV3PluginDevice(string settingsPrefix, string channelsControlTitle, bool fromDevice = false) : base(settingsPrefix, channelsControlTitle, fromDevice)
        {
        }

        /// <summary>
        /// Overrides the base so the settings control is always shown.
        /// </summary>
        public override bool SettingsControlIsVisible => true;
    }
}
