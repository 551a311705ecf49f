/*
 * Extends pedal settings for a SimNet motor with a haptics type and an intensity type. Frequency
 * support and the frequency ceiling come from the haptics type rather than from the provider,
 * while MinFrequency still comes from the provider.
 */
using System.Windows.Controls;
using LanleLio;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices.UI;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;

public class SimNetPedalsSettings : PedalSettings
{
    private SimNetHapticsType _simNetHapticsType;
    private SimNetHapticsIntensityType _simNetHapticsIntensityType;

    public SimNetHapticsType SimNetHapticsType
    {
        get => _simNetHapticsType;
        set
        {
            if (_simNetHapticsType == value) return;
            _simNetHapticsType = value;
            // Both setters notify the derived properties, since all of them depend on these two
            // values.
            NotifyChange(() => HasIntensityType);
            NotifyChange(() => HasFrequency);
            NotifyChange(() => MaxFrequency);
            NotifyChange(() => SimNetHapticsType);
        }
    }

    public SimNetHapticsIntensityType SimNetHapticsIntensityType
    {
        get => _simNetHapticsIntensityType;
        set
        {
            if (_simNetHapticsIntensityType == value) return;
            _simNetHapticsIntensityType = value;
            NotifyChange(() => HasIntensityType);
            NotifyChange(() => HasFrequency);
            NotifyChange(() => MaxFrequency);
            NotifyChange(() => SimNetHapticsIntensityType);
        }
    }

    [JsonIgnore]
    public bool HasIntensityType => SimNetHapticsType != SimNetHapticsType.RumbleMotor;

    [JsonIgnore]
    public override bool HasFrequency => SimNetHapticsType != SimNetHapticsType.RumbleMotor;

    [JsonIgnore]
    public override int MaxFrequency => SimnetHaptic.MaxFreqForType(SimNetHapticsType);

    /// <summary>
    /// Builds a new control bound to this instance on every read.
    /// </summary>
    [JsonIgnore]
    public override Control HardwareSettingsControl => new SimNetMotorSettings { SimNetPedalsSettings = this };
}
