/*
 * Device instance for the GIMax gear indicator. On each game update it either shows the current
 * gear or closes the display link when the device should not run. With BlinkOnRedline on, the gear
 * blanks periodically while the redline flag is set. Settings serialize directly from
 * GIMaxSettings, and either SetSettings or LoadDefaultSettings must run before DataUpdate, which
 * reads them.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json.Linq;

    using SimHub.Plugins.Devices;
    using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
    using SimHub.Plugins.OutputPlugins.CommonDevices.UI;

    using GameReaderCommon;

    public class GIMaxDevice : DeviceInstance
    {
        private GIMaxSettings _GIMAXSettings;
        /// <summary>
        /// Raises a change notification only when a different settings object is assigned.
        /// </summary>
        public GIMaxSettings GIMAXSettings
        {
            get => _GIMAXSettings;
            set
            {
                if (Equals(_GIMAXSettings, value))
                    return;

                _GIMAXSettings = value;
                OnPropertyChanged();
            }
        }

        private SymProjectsLedGearManager SymProjectsLedGearManager = new SymProjectsLedGearManager();

        /// <summary>
        /// Reports Connected only when the manager says so; any other case, including a null
        /// manager, reports Scanning.
        /// </summary>
        public override DeviceState GetDeviceState() => (SymProjectsLedGearManager?.IsConnected() ?? false)
            ? DeviceState.Connected
            : DeviceState.Scanning;

        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            if (ShouldBeRunning())
            {
                // Falls back to "N" when no game data is present.
                var gear = data.NewData?.Gear ?? "N";

                if (GIMAXSettings.BlinkOnRedline)
                {
                    var redLineReached = data.NewData?.CarSettings_RPMRedLineReached;

                    // Blanks the gear when the redline flag is nonzero and the time of day in
                    // milliseconds, modulo 400, is at least 200. At 1,250 ms the remainder is 250,
                    // so the gear is blank; at 1,100 ms it is 100, so the gear shows. This gives a
                    // 200 ms on / 200 ms off cycle.
                    if (redLineReached.GetValueOrDefault() != 0 && !(DateTime.Now.TimeOfDay.TotalMilliseconds % 400 < 200))
                        gear = " ";
                    else
                        gear = data.NewData?.Gear ?? "N";
                }

                // Brightness comes from the settings preset and is sent with every update.
                SymProjectsLedGearManager.Display(new SymProjectsLedGearManagerGearCommand()
                {
                    Brightness = GIMAXSettings.BrightnessPreset.Brightness,
                    Gear = gear
                });

                // Returning here keeps the running path from reaching Close.
                return;
            }

            SymProjectsLedGearManager.Close();
        }

        public override void End() => SymProjectsLedGearManager.Dispose();

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        /// <summary>
        /// Serializes the whole settings object as the stored device settings.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => JToken.FromObject(GIMAXSettings);

        /// <summary>
        /// Yields one control whose data context is the current settings object.
        /// </summary>
        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(
                new GIMaxSettingsUI()
                {
                    DataContext = GIMAXSettings
                }, 0, "Gear indicator", DeviceSettingControlKind.None);
        }

        /// <summary>
        /// Replaces the settings object instead of updating the existing one in place.
        /// </summary>
        public override void SetSettings(JToken settings, bool isDefault) => GIMAXSettings = settings.ToObject<GIMaxSettings>();

        public override void LoadDefaultSettings() => GIMAXSettings = new GIMaxSettings();
    }
}
