/*
 * Keeps two encoder-light settings for a GT Neo LED module and copies them onto the live device
 * driver before each display pass. Both properties notify listeners only when their value really
 * changes. DeviceDriver_BeforeDisplay compares each one with the driver instance, writes across
 * any that differ, and then passes control to the base handler. The bottom settings panel is a
 * SimgicGTNeoSettingsUI bound to this object.
 */
using System;
using System.Drawing;
using LanleLio;
using Newtonsoft.Json;
using SimHub.Plugins.Devices.Registry.SimgicGTNeo;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.Registry.GridBrows;
public class GTNeoLedModuleSettings : LedModuleSettings<SimagicGTNeoManagerNew>, IAbsoluteEncodersSettings
{
    public GTNeoLedModuleSettings(string deviceName, int ledCount, int buttonsCount, int encodersCount, Color[] defaultButtonsColor, Color[] defaultEncodersColor, SimagicGTNeoManagerNew ledDriver = null, int? rawLedcount = null)
        : base(deviceName, ledCount, buttonsCount, encodersCount, defaultButtonsColor, defaultEncodersColor, ledDriver, rawLedcount)
    {
    }

    bool _useAbsoluteEncodersLights;

    public bool UseAbsoluteEncodersLights
    {
        get => _useAbsoluteEncodersLights;
        set
        {
            // An equal value returns early, so OnPropertyChanged fires only on a real change.
            if (_useAbsoluteEncodersLights == value)
                return;
            _useAbsoluteEncodersLights = value;
            OnPropertyChanged(nameof(UseAbsoluteEncodersLights));
        }
    }

    int _absoluteEncodersLightsOffset;

    public int AbsoluteEncodersLightsOffset
    {
        get => _absoluteEncodersLightsOffset;
        set
        {
            // Any int is accepted here, including zero and negatives, because no range is
            // enforced.
            if (_absoluteEncodersLightsOffset == value)
                return;
            _absoluteEncodersLightsOffset = value;
            OnPropertyChanged(nameof(AbsoluteEncodersLightsOffset));
        }
    }

    protected override void DeviceDriver_BeforeDisplay(object sender, EventArgs e)
    {
        // The pattern match skips the sync when the driver instance does not implement
        // ISimagicEncoders, and the base handler still runs.
        if (DeviceDriver.GetDriverInstance() is ISimagicEncoders driver)
        {
            if (driver.UseAbsoluteEncodersLights != UseAbsoluteEncodersLights)
            {
                driver.UseAbsoluteEncodersLights = UseAbsoluteEncodersLights;
                // SettingsChanged runs only when a value differs, not on every display pass, so if
                // both values differ it is called twice.
                driver.SettingsChanged();
            }

            if (driver.AbsoluteEncodersLightsOffset != AbsoluteEncodersLightsOffset)
            {
                driver.AbsoluteEncodersLightsOffset = AbsoluteEncodersLightsOffset;
                driver.SettingsChanged();
            }
        }

        base.DeviceDriver_BeforeDisplay(sender, e);
    }

    /// <summary>
    /// JsonIgnore keeps this UI property out of the saved JSON, and each read builds a new control.
    /// </summary>
    [JsonIgnore]
    public override Control ExtraSettingsControlBottom =>
        new SimgicGTNeoSettingsUI { GTNeoLedModuleSettings = this };
    }
