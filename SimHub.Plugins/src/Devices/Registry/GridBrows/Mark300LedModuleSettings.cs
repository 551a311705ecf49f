/*
 * Stores the absolute-encoder-light flag and offset for a Mark 300 LED module and syncs them to
 * the device driver before it displays. The setters raise property-changed only on a real change.
 * DeviceDriver_BeforeDisplay checks the driver instance for ISimagicEncoders, writes across each
 * differing value with its own SettingsChanged call, and then calls the base handler. The bottom
 * panel reuses the GT Neo settings control.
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
public class Mark300LedModuleSettings : LedModuleSettings<SimagicMark300Manager>, IAbsoluteEncodersSettings
{
    public Mark300LedModuleSettings(string deviceName, int ledCount, int buttonsCount, int encodersCount, Color[] defaultButtonsColor, Color[] defaultEncodersColor, SimagicMark300Manager ledDriver = null, int? rawLedcount = null)
        : base(deviceName, ledCount, buttonsCount, encodersCount, defaultButtonsColor, defaultEncodersColor, ledDriver, rawLedcount)
    {
    }

    bool _useAbsoluteEncodersLights;

    public bool UseAbsoluteEncodersLights
    {
        get => _useAbsoluteEncodersLights;
        set
        {
            // An early return on an equal value stops redundant change notifications.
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
            // The offset takes any int, including negatives, because this setter checks no range.
            if (_absoluteEncodersLightsOffset == value)
                return;
            _absoluteEncodersLightsOffset = value;
            OnPropertyChanged(nameof(AbsoluteEncodersLightsOffset));
        }
    }

    protected override void DeviceDriver_BeforeDisplay(object sender, EventArgs e)
    {
        // Drivers that do not implement ISimagicEncoders are left alone, and only the base handler
        // runs.
        if (DeviceDriver.GetDriverInstance() is ISimagicEncoders driver)
        {
            // Comparing first means the driver is told about a change only once per actual change,
            // not on every frame.
            if (driver.UseAbsoluteEncodersLights != UseAbsoluteEncodersLights)
            {
                driver.UseAbsoluteEncodersLights = UseAbsoluteEncodersLights;
                driver.SettingsChanged();
            }

            if (driver.AbsoluteEncodersLightsOffset != AbsoluteEncodersLightsOffset)
            {
                driver.AbsoluteEncodersLightsOffset = AbsoluteEncodersLightsOffset;
                // A separate SettingsChanged call is made per differing value, so two changes in
                // one pass produce two calls.
                driver.SettingsChanged();
            }
        }

        base.DeviceDriver_BeforeDisplay(sender, e);
    }

    /// <summary>
    /// A fresh SimgicGTNeoSettingsUI is created on every read and bound to this Mark 300 settings
    /// object.
    /// </summary>
    public override Control ExtraSettingsControlBottom =>
        new SimgicGTNeoSettingsUI { GTNeoLedModuleSettings = this };
    }
