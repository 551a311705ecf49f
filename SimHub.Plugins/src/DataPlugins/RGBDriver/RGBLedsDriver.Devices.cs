// Written for the device LED modules: an LED profile kept in a device's own saved settings (its "leds" entry)
// instead of a file of its own, for devices whose LEDs show only some colours.
using System.Drawing;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;

namespace SimHub.Plugins.DataPlugins.RGBDriver
{
    public partial class RGBLedsDriver
    {
        /// <summary>
        /// A driver over settings the device module saves itself (SettingsFileName stays null: SaveSettings writes nothing).
        /// isEnabled: it computes its LEDs on each data update (else its owner calls UpdateData);
        /// availableColors: the only colours the device's LEDs show (the effects then pick among them), null for any colour.
        /// </summary>
        public RGBLedsDriver(LedsSettings settings, bool isEnabled, Color[] availableColors)
        {
            Settings = settings ?? new LedsSettings();
            if (Settings.Profiles.Count == 0)
            {
                Settings.AddProfile(new Profile { Name = "Default Profile" }, false);
            }

            Settings.IsRestrictedColorSet = availableColors != null;
            Settings.AvailableColors = availableColors;
            Settings.ContainerFactories = LoadFactories();
            if (isEnabled)
            {
                PluginManager.SDataUpdated += UpdateDataCore;
            }
        }

        /// <summary>The device module forces the LED editor to show the brightness slider.</summary>
        public bool ForceBrightnessSlider { get; set; }

        /// <summary>The settings as the device module saves them (its "leds" entry).</summary>
        public JToken GetSettingsJToken() => JToken.FromObject(Settings);
    }
}
