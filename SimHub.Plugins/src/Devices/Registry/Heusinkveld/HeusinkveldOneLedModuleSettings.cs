/*
 * Sets up the Heusinkveld One's 9-LED module without a brightness section and keeps its extra
 * high-brightness option. Each time a new RGB LED driver is built from defaults or from saved
 * "leds" JSON, InitLedsDriver reapplies the profile path, the forced LED count, the brightness
 * slider and the enabled callback. Before display, the unlock flag from the extra settings is
 * copied onto the device driver instance.
 */
using LanleLio;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Devices.Registry.Heusinkveld.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.Registry.Heusinkveld;
public class HeusinkveldOneLedModuleSettings : LedModuleSettings<HeusinkveldOneManager>
{
    private const int LEDCOUNT = 9;

    /// <summary>
    /// The as cast gives null when ExtraSettings holds some other type.
    /// </summary>
    private HeusinkveldOneExtraSettings DeviceSettings => ExtraSettings as HeusinkveldOneExtraSettings;

    public override object GetExtraSettings() => new HeusinkveldOneExtraSettings();

    public override Control ExtraSettingsControlBottom => new HeusinkveldOneExtraSettingsControl
    {
        Settings = DeviceSettings
    };

    /// <summary>
    /// The split 1, 9 − 2, 1 gives 1 + 7 + 1 = 9 LEDs.
    /// </summary>
    public HeusinkveldOneLedModuleSettings() : base(new LedModuleOptions
    {
        DeviceName = "Heusinkveld One",
        LedCount = LEDCOUNT,
        EnableBrightnessSection = false,
        LedSplit = new LedSplit(new[] { 1, LEDCOUNT - 2, 1 })
    }) { }

    /// <summary>
    /// Only the LED driver's settings are saved, under the "leds" key that SetSettings reads back.
    /// </summary>
    public override Dictionary<string, JToken> GetSettings(bool forTemplate) => new()
    {
        { "leds", LedsDriver.GetSettingsJToken() }
    };

    protected override void DeviceDriver_BeforeDisplay(object sender, EventArgs e)
    {
        if (DeviceDriver?.GetDriverInstance() is HeusinkveldOneDriver deviceInstance)
        {
            deviceInstance.UnlockBrightness = DeviceSettings.UnlockHighBrightness;
        }
    }

    public override void LoadDefaults()
    {
        // Transparent is placed first, ahead of the device's own colours, in the list of colours
        // offered.
        LedsDriver = new DataPlugins.RGBDriver.RGBLedsDriver(
            new DataPlugins.RGBDriver.Settings.LedsSettings(),
            isEnabled: true,
            availableColors: new[] { Color.Transparent }.Concat(HeusinkveldOneDriver.AvailableColors).ToArray()
        );

        InitLedsDriver();
    }

    public override void SetSettings(Dictionary<string, JToken> res, bool isDefault)
    {
        // If "leds" is missing or null, the current LedsDriver is kept unchanged.
        if (res.TryGetValue("leds", out var leds) && leds != null)
        {
            LedsDriver = new DataPlugins.RGBDriver.RGBLedsDriver(
                res["leds"].ToObject<DataPlugins.RGBDriver.Settings.LedsSettings>(),
                isEnabled: true,
                availableColors: new[] { Color.Transparent }.Concat(HeusinkveldOneDriver.AvailableColors).ToArray()
            );
            
            InitLedsDriver();
        }
    }

    /// <summary>
    /// This must run after each new LedsDriver, because a fresh driver does not carry these
    /// settings over.
    /// </summary>
    private void InitLedsDriver()
    {
        SetBuiltInProfilePath(LedsDriver.Settings, "S2", MakeBuiltInAllowed);
        LedsDriver.ForceBrightnessSlider = true;
        LedsDriver.Settings.ForcedLedCount = LEDCOUNT;
        // The callback reads IsEnabled each time it is called, so later changes to IsEnabled are
        // seen without resetting it.
        LedsDriver.SetEnabledCallback(() => IsEnabled);
    }
}
