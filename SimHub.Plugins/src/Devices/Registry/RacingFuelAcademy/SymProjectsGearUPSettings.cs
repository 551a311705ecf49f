using Newtonsoft.Json.Linq;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Devices.Registry.RacingFuelAcademy.UI;
using System.Windows.Media;
using TaltaZa.Extensions;
using ACToolsUtilities.UI;

namespace SimHub.Plugins.Devices.Registry.RacingFuelAcademy
{
    #region Settings

    /// <summary>
    /// Per-device options for the GearUp display; BlinkDelay is a blink period, truncated to an int
    /// when it is applied.
    /// </summary>
    public class SymProjectsGearUPExtraSettings
    {
        public Color GearColor { get; set; } = Colors.Green;
        public Color GearRedlineColor { get; set; } = Colors.Red;
        public double BlinkDelay { get; set; } = 500;

        public bool UseRedline { get; set; } = true;
    }

    [AddINotifyPropertyChangedInterface]
    public class SymProjectsGearUPSettings : LedModuleSettings<SymProjectsGearUPManager>
    {

        private Blinker blinker = new Blinker();

        /// <summary>
        /// "-" is passed as the settings path, unlike the Innato devices, which use JSON file
        /// paths.
        /// </summary>
        public SymProjectsGearUPSettings() : base("-", "SymProjects GearUp", 8) { }
        /// <summary>
        /// This is null if ExtraSettings holds another type, and BeforeDisplay dereferences it
        /// without a check.
        /// </summary>
        private SymProjectsGearUPExtraSettings DeviceSettings => ExtraSettings as SymProjectsGearUPExtraSettings;


        public override object GetExtraSettings() => new SymProjectsGearUPExtraSettings();

        public override Control GetExtraSectionEditor() => new SymProjectsGearUPSettingsControl { Settings = ExtraSettings as SymProjectsGearUPExtraSettings };

        /// <summary>
        /// Runs before each frame: sets the gear, picks a colour that blinks at redline, then
        /// applies brightness.
        /// </summary>
        protected override void DeviceDriver_BeforeDisplay(object sender, EventArgs e)
        {
            var device = (sender as SymProjectsGearUPManager)?.Device;

            // Null-propagated data compares false, so blinking is off when there is no data.
            var isBlinking = PluginManager.Instance.LastData?.NewData?.CarSettings_RPMRedLineReached > 0;

            // The gear is cleared (null) whenever no game is running.
            device.SetGear(PluginManager.Instance.LastData?.GameRunning == true ? PluginManager.Instance.LastData?.NewData?.Gear : null);

            blinker.Started = isBlinking;
            // The timing is refreshed every frame, so edits to BlinkDelay apply live.
            blinker.BlinkTime = (int)DeviceSettings.BlinkDelay;

            // When UseRedline is set, the colour alternates between the redline and normal colours
            // while the blinker is on.
            if (DeviceSettings.UseRedline)
                device.SetGearColor(blinker.Blink ? DeviceSettings.GearRedlineColor.ToDrawingColor() : DeviceSettings.GearColor.ToDrawingColor());
            else
                device.SetGearColor(DeviceSettings.GearColor.ToDrawingColor());

            // Brightness follows the global preset, not a per-device setting.
            device.SetGearBrightness(GlobalBrightnessPreset.Brightness);
        }


    }

    [AddINotifyPropertyChangedInterface]
    public class RacingFuelAcademyButtonBoxModuleExtraSettings
    {

        /// <summary>
        /// Screen and button brightness default to 100, a full-scale value.
        /// </summary>
        public int ScreenBrightness { get; set; } = 100;
        public int ButtonsBrightness { get; set; } = 100;
        public bool EnableGearDisplay { get; set; } = true;

    }

    [AddINotifyPropertyChangedInterface]
    public class RacingFuelAcademyButtonBoxModuleSettings : LedModuleSettings<RacingFuelAcademyButtonBoxManager>
    {

        public RacingFuelAcademyButtonBoxModuleSettings() : base("-", "Racing Fuel Academy Button box", 9)
        {

        }

        private RacingFuelAcademyButtonBoxModuleExtraSettings DeviceSettings => ExtraSettings as RacingFuelAcademyButtonBoxModuleExtraSettings;

        public override object GetExtraSettings() => new RacingFuelAcademyButtonBoxModuleExtraSettings();

        public override Control GetExtraSectionEditor() =>
            new RacingFuelAcademyButtonBoxExtraSettingsControl { Settings = ExtraSettings as RacingFuelAcademyButtonBoxModuleExtraSettings };

        protected override void DeviceDriver_BeforeDisplay(object sender, EventArgs e)
        {
            var device = (sender as RacingFuelAcademyButtonBoxManager)?.Device;

            // The gear is cleared when the gear display is disabled or no game is running; every
            // device call is null-safe.
            device?.SetGear(DeviceSettings.EnableGearDisplay && PluginManager.Instance.LastData?.GameRunning == true ? PluginManager.Instance.LastData?.NewData?.Gear : null);
            device?.SetScreenBrightness(DeviceSettings.ScreenBrightness);
            device?.SetButtonsBrightness(DeviceSettings.ButtonsBrightness);


        }


    }
    /// <summary>
    /// Brake-light module whose 16 LEDs are driven by an RGB LED driver with a fixed four-colour
    /// palette.
    /// </summary>
    public class RacingFuelAcademyGTWheelLedModuleSettings : LedModuleSettings<RacingFuelAcademyGTWheelManager>
    {
        public RacingFuelAcademyGTWheelLedModuleSettings()
            : base("-", "Racing Fuel Academy Brake light", 16)
        {
        }



        /// <summary>
        /// Only the LED driver state is persisted, under the "leds" key.
        /// </summary>
        public override Dictionary<string, JToken> GetSettings(bool forTemplate) => new Dictionary<string, JToken>()
        {
            {"leds", LedsDriver.GetSettingsJToken()}
        };

        public override void LoadDefaults()
        {
            LedsDriver = new DataPlugins.RGBDriver.RGBLedsDriver(new DataPlugins.RGBDriver.Settings.LedsSettings()
                , true
                , new System.Drawing.Color[] { System.Drawing.Color.Transparent, System.Drawing.Color.Red, System.Drawing.Color.Yellow, System.Drawing.Color.Green }
                );
            InitLedsDriver();
        }

        /// <summary>
        /// A missing or null "leds" entry leaves the current driver unchanged.
        /// </summary>
        public override void SetSettings(Dictionary<string, JToken> res, bool isDefault)
        {
            if (res.TryGetValue("leds", out var leds) && leds != null)
            {
                LedsDriver = new DataPlugins.RGBDriver.RGBLedsDriver(res["leds"].ToObject(typeof(DataPlugins.RGBDriver.Settings.LedsSettings)) as DataPlugins.RGBDriver.Settings.LedsSettings
                , true
                , new System.Drawing.Color[] { System.Drawing.Color.Transparent, System.Drawing.Color.Red, System.Drawing.Color.Yellow, System.Drawing.Color.Green }
                );
                InitLedsDriver();
            }
        }

        /// <summary>
        /// Must run after every driver rebuild, because a new driver does not carry over these
        /// overrides.
        /// </summary>
        private void InitLedsDriver()
        {
            LedsDriver.ForceBrightnessSlider = true;
            // The LED count is pinned at 16 whatever the loaded settings say.
            LedsDriver.Settings.ForcedLedCount = 16;
            // The driver asks the module for its enabled state on demand instead of holding a
            // copy.
            LedsDriver.SetEnabledCallback(() => this.IsEnabled);
        }
    }

    #endregion

}
