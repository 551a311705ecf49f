/*
 * Base wind device that wraps a WindBaseDeviceAdapter built around the given output, and forwards
 * data ticks, shutdown, status and button actions to it. Settings are stored as three JSON blocks.
 * The wind settings replace the adapter's object, while the output and control settings are merged
 * into the adapter's existing objects. Loading either defaults or saved settings runs the same
 * order: set the wind settings, InitSettings, Init, then refresh the channel flags and plugin
 * messages.
 */
using GameReaderCommon;

using Newtonsoft.Json.Linq;

using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using SimHub.Plugins.Devices;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Shell;

using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public class WindDevice : CompositableDeviceInstance
    {
        public override string CompositeLabel => "Wind";
        public override string CompositeCode => "Wind";

        public override object GetDeviceStatus()
        {
            return WindBaseAdapter.GetDeviceStatus();
        }

        private WindBaseDeviceAdapter _WindBaseAdapter;

        /// <summary>
        /// Raises a change notification only when a different adapter is assigned.
        /// </summary>
        public WindBaseDeviceAdapter WindBaseAdapter
        {
            get { return _WindBaseAdapter; }
            set
            {
                if (Equals(_WindBaseAdapter, value)) return;
                _WindBaseAdapter = value;
                NotifyPropertyChanged(nameof(WindBaseAdapter));
            }
        }


        public WindDevice(IWindDeviceOutput output) : base()
        {
            // The adapter receives both the output and this device.
            WindBaseAdapter = new WindBaseDeviceAdapter(output, this);

        }

        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // Copied on every tick, so the adapter picks up enable changes without a separate
            // hook.
            WindBaseAdapter.Settings.IsEnabled = Enabled;
            WindBaseAdapter.DataUpdate(pluginManager, ref data);
        }

        public override void End()
        {
            // Uses the shared PluginManager instance rather than one passed in.
            WindBaseAdapter.End(PluginManager.Instance);
        }


        public override DeviceState GetDeviceState()
        {
            // Reports Scanning whenever the output is not connected, and Connected otherwise.
            if (WindBaseAdapter.Output.IsConnected == false) { return DeviceState.Scanning; }
            return DeviceState.Connected;
        }



        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            return WindBaseAdapter.ControlSettings.GetDynamicButtonActions();
        }

        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            return JToken.FromObject(new Dictionary<string, JToken>
                {
                    { "WindSettings", JToken.FromObject(WindBaseAdapter.Settings) },
                    { "OutputSettings", JToken.FromObject(WindBaseAdapter.OutputSettings) },
                    { "ControlsSettings", JToken.FromObject(WindBaseAdapter.ControlSettings) }
                });
        }

        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            // Yields two pages: the wind settings bound to the adapter, and a controls page bound
            // to this device.
            yield return new DeviceSettingControl
                (
                new WindDeviceSettingsUI() { WindBaseAdapter = WindBaseAdapter },
                 0,
                 "Wind",
                 DeviceSettingControlKind.None
                );
            yield return new DeviceSettingControl
                (
                new WindDeviceControlUI() { WindDevice = this },
                 150,
                 "Controls",
                 DeviceSettingControlKind.Controls
                );
        }

        public override void LoadDefaultSettings()
        {
            WindBaseAdapter.Settings = new WindSettingsBase();
            WindBaseAdapter.InitSettings();
            WindBaseAdapter.Init(PluginManager.Instance);
            SetVisibleChannels(WindBaseAdapter.Settings);
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
            var entries = settings?.ToObject<Dictionary<string, JToken>>();
            // Missing or null wind settings fall back to a new WindSettingsBase, so this path then
            // matches LoadDefaultSettings.
            WindBaseAdapter.Settings = entries?.GetValueOrDefault("WindSettings")?.ToObject<WindSettingsBase>() ?? new WindSettingsBase();
            WindBaseAdapter.InitSettings();
            WindBaseAdapter.Init(PluginManager.Instance);
            SetVisibleChannels(WindBaseAdapter.Settings);

            // Populate writes into the existing objects after Init, so keys absent from the JSON
            // keep their current values.
            var jOutputSettings = entries?.GetValueOrDefault("OutputSettings");
            if (jOutputSettings != null)
            {
                jOutputSettings.Populate(WindBaseAdapter.OutputSettings);
            }
            var jControlSettings = entries?.GetValueOrDefault("ControlsSettings");
            if (jControlSettings != null)
            {
                jControlSettings.Populate(WindBaseAdapter.ControlSettings);
            }
        }

        protected void SetVisibleChannels(WindSettingsBase settings)
        {
            // Visibility comes from the output; for example, VirtualWindDeviceOutput hides the
            // center. The three messages are created anew on every call.
            settings.ShowCenter = WindBaseAdapter.Output.ShowCenterChannel;
            settings.ShowLeft = WindBaseAdapter.Output.ShowLeftChannel;
            settings.ShowRight = WindBaseAdapter.Output.ShowRightChannel;
            settings.StaticWindMessage = PluginManager.Instance.CreatePluginMessage("Idle wind");
            settings.DynamicWindMessage = PluginManager.Instance.CreatePluginMessage("Speed based wind");
            settings.PluginWindMessage = PluginManager.Instance.CreatePluginMessage("Wind");
        }


    }
}
