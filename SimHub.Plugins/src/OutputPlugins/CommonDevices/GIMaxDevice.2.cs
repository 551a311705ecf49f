/*
 * Shows the current gear on the LED gear display. Each DataUpdate either sends a gear command
 * built from game data and GIMaxSettings, or closes the manager when the device should not run.
 * The gear can blink while the redline is reached. Settings are stored as a serialized
 * GIMaxSettings and edited through GIMaxSettingsUI, which binds to the same instance. SetSettings
 * or LoadDefaultSettings must run before DataUpdate, because DataUpdate reads GIMAXSettings
 * without a null check.
 */
using LanleLio;
using LanleLio.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.BrightnessControl;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.CommonDevices.UI;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Reflection.Emit;
using System.Security.Policy;
using System.Windows.Media.Media3D;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.CommonDevices
{
    public class GIMaxDevice : SimHub.Plugins.Devices.DeviceInstance
    {
        /// <summary>
        /// One manager lives as long as the device instance; it is closed when the device should
        /// not run and disposed in End.
        /// </summary>
        private SymProjectsLedGearManager SymProjectsLedGearManager = new();

        #region Device Content
        private GIMaxSettings gimaxSettings;
        /// <summary>
        /// SetValueAndEvent stores the value and raises a change event, so anything bound to the
        /// property sees a replaced settings object.
        /// </summary>
        public GIMaxSettings GIMAXSettings { get => gimaxSettings; set => this.SetValueAndEvent(ref gimaxSettings, value); }
        #endregion

        #region Device
        /// <summary>
        /// Any state other than a connected manager is reported as Scanning, including a null
        /// manager.
        /// </summary>
        public override SimHub.Plugins.Devices.DeviceState GetDeviceState()
        {
            return SymProjectsLedGearManager?.IsConnected() == true
                ? SimHub.Plugins.Devices.DeviceState.Connected
                : SimHub.Plugins.Devices.DeviceState.Scanning;
        }

        /// <summary>
        /// The gear falls back to "N" when there is no new data or the gear is null.
        /// </summary>
        public override void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data)
        {
            if (ShouldBeRunning())
            {
                var value = data.NewData?.Gear ?? "N";

                if (GIMAXSettings.BlinkOnRedline)
                {
                    // With blinking enabled and the redline flag set, the time of day modulo 400
                    // ms selects the output. A value of 250 ms is at least 200, so a space is
                    // shown; 150 ms shows the gear. The result is a 400 ms cycle that is blank for
                    // half of it.
                    if ((data.NewData?.CarSettings_RPMRedLineReached ?? 0) != 0 && DateTime.Now.TimeOfDay.TotalMilliseconds % 400 >= 200)
                    {
                        value = " ";
                    }
                    else
                    {
                        value = data.NewData?.Gear ?? "N";
                    }
                }

                // Brightness comes from the preset on every frame, so changes to the preset apply
                // on the next update.
                SymProjectsLedGearManager.Display(new SymProjectsLedGearManagerGearCommand
                {
                    Brightness = GIMAXSettings.BrightnessPreset.Brightness,
                    Gear = value
                });
            }
            else
            {
                // Closing whenever the device should not run releases the hardware; Display is
                // expected to reconnect it once running resumes.
                SymProjectsLedGearManager.Close();
            }
        }

        public override void End()
        {
            // Disposes the manager when the device ends.
            SymProjectsLedGearManager.Dispose();
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        /// <summary>
        /// Both flags are ignored, so templates, defaults and normal saves all serialize the same
        /// full settings object.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            return JToken.FromObject(GIMAXSettings);
        }

        public override IEnumerable<SimHub.Plugins.Devices.DeviceSettingControl> GetSettingsControls()
        {
            // The settings view gets the current settings instance as its DataContext, so edits
            // reach DataUpdate directly.
            yield return new SimHub.Plugins.Devices.DeviceSettingControl(new GIMaxSettingsUI { DataContext = GIMAXSettings }, 0, "Gear indicator");
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
            // Replaces the whole settings object with one deserialized from the stored JSON.
            GIMAXSettings = settings.ToObject<GIMaxSettings>();
        }
        public override void LoadDefaultSettings()
        {
            GIMAXSettings = new GIMaxSettings();
        }
        #endregion Device
    }
}
