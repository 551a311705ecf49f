/*
 * Holds one pedal channel's haptic settings: pressure gating, blocking mode, external axis
 * assignment, test pulse parameters and an optional correction curve, plus runtime values the
 * provider writes each update. Every setter skips equal values and raises PropertyChanged, and the
 * owner, blocking mode and SimNet type setters also notify the properties derived from them.
 * Members marked JsonIgnore are runtime or derived values and are not saved. The effective
 * blocking mode and the frequency limits come from the owning settings' provider, reached through
 * Owner.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.AlnoNor;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.GenericResponseFilters;
using SimHub.Plugins.UI.Axis;
using XceedWpfControl = Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;

public partial class PedalSettings : INotifyPropertyChanged
{
    /// <summary>
    /// Stays at its default until StartTest, which keeps IsTesting false at first because the
    /// elapsed time is far beyond half a second.
    /// </summary>
    private DateTime testStarted;
    private bool _blockEffectsWhenNotPressed;
    private BlockingMode _storedBlockingMode;
    private ChannelInformation _channelInformation;
    private double _currentNativeValue;
    private bool _axisActive;
    private bool _useCorrectionCurve;
    private double _lastValue;
    private HapticSettingsBase _owner;

    public event PropertyChangedEventHandler PropertyChanged;

    [JsonIgnore] public virtual Control HardwareSettingsControl => null;

    public bool BlockEffectsWhenNotPressed
    {
        get => _blockEffectsWhenNotPressed;
        set
        {
            if (_blockEffectsWhenNotPressed == value) return;
            _blockEffectsWhenNotPressed = value;
            NotifyChange(() => BlockEffectsWhenNotPressed);
        }
    }

    /// <summary>
    /// A private property, so the saved value round-trips under the name BlockingMode while the
    /// public BlockingMode stays computed; Newtonsoft reads and writes it because of the attribute.
    /// </summary>
    [JsonProperty("BlockingMode")]
    private BlockingMode _blockingMode
    {
        get => _storedBlockingMode;
        set
        {
            if (_storedBlockingMode == value) return;
            _storedBlockingMode = value;
            NotifyChange(() => BlockingMode);
            NotifyChange(() => _blockingMode);
        }
    }

    [JsonIgnore]
    public virtual BlockingMode BlockingMode => Owner?.MotorsWithFrequencyChannelsSettingsProvider?.GetForcedBlockingMode(_blockingMode) ?? _blockingMode;

    public AxisAssignment ExternalAxis { get; } = new AxisAssignment();

    [JsonIgnore]
    public ChannelInformation ChannelInformation
    {
        get => _channelInformation;
        set
        {
            if (Equals(_channelInformation, value)) return;
            _channelInformation = value;
            NotifyChange(() => ChannelInformation);
        }
    }

    /// <summary>
    /// A percentage of pedal travel; the provider divides it by 100 before comparing it with the
    /// axis value.
    /// </summary>
    private double _minimumPressure = 2.0;

    public double MinimumPressure
    {
        get => _minimumPressure;
        set
        {
            if (_minimumPressure == value) return;
            _minimumPressure = value;
            NotifyChange(() => MinimumPressure);
        }
    }

    /// <summary>
    /// Also a percentage; 100 means full gain once divided by 100.
    /// </summary>
    private double _testingGain = 100;

    public double TestingGain
    {
        get => _testingGain;
        set
        {
            if (_testingGain == value) return;
            _testingGain = value;
            NotifyChange(() => TestingGain);
        }
    }

    private int _testingFrequency = 30;

    public int TestingFrequency
    {
        get => _testingFrequency;
        set
        {
            if (_testingFrequency == value) return;
            _testingFrequency = value;
            NotifyChange(() => TestingFrequency);
        }
    }


    /// <summary>
    /// These read Owner without a null check, so Owner must be set before they are evaluated;
    /// subclasses may override them.
    /// </summary>
    [JsonIgnore]
    public virtual bool HasFrequency => Owner.MotorsWithFrequencyChannelsSettingsProvider.HardwareFrequencyRange()
        .HasFrequency;

    [JsonIgnore]
    public virtual int MaxFrequency => Owner.MotorsWithFrequencyChannelsSettingsProvider.HardwareFrequencyRange()
        .Maximum;

    [JsonIgnore]
    public virtual int MinFrequency => Owner.MotorsWithFrequencyChannelsSettingsProvider.HardwareFrequencyRange()
        .Minimum;

    [JsonIgnore]
    public double CurrentNativeValue
    {
        get => _currentNativeValue;
        set
        {
            if (_currentNativeValue == value) return;
            _currentNativeValue = value;
            NotifyChange(() => CurrentNativeValue);
        }
    }

    /// <summary>
    /// Starts a half-second test pulse; while IsTesting holds, the provider sends TestingFrequency
    /// and TestingGain.
    /// </summary>
    internal void StartTest()
    {
        testStarted = DateTime.UtcNow;
    }

    /// <summary>
    /// Passes the gain through unchanged unless the correction curve is on, in which case
    /// SplineFilter maps it.
    /// </summary>
    internal double ApplyFilter(double v)
    {
        if (!UseCorrectionCurve) return v;

        return SplineFilter.GetOutput(v);
    }

    /// <summary>
    /// Measured in UTC, so local clock shifts do not stretch or cut the pulse.
    /// </summary>
    internal bool IsTesting => (DateTime.UtcNow - testStarted).TotalSeconds <= 0.5;

    [JsonIgnore]
    public bool AxisActive
    {
        get => _axisActive;
        set
        {
            if (_axisActive == value) return;
            _axisActive = value;
            NotifyChange(() => AxisActive);
        }
    }

    /// <summary>
    /// Defaults to true; a provider may set it false when the device reports the pedal as missing.
    /// </summary>
    private bool _axisAvailable = true;


    [JsonIgnore]
    public bool AxisAvailable
    {
        get => _axisAvailable;
        set
        {
            if (_axisAvailable == value) return;
            _axisAvailable = value;
            NotifyChange(() => AxisAvailable);
        }
    }
    
    public SplineFilter SplineFilter { get; } = new SplineFilter();

    public bool UseCorrectionCurve
    {
        get => _useCorrectionCurve;
        set
        {
            if (_useCorrectionCurve == value) return;
            _useCorrectionCurve = value;
            NotifyChange(() => UseCorrectionCurve);
        }
    }
    
    [JsonIgnore]
    public double LastValue { get => _lastValue; 
        internal set
        {
            if (_lastValue == value) return;
            _lastValue = value;
            NotifyChange(() => LastValue);
        }
    }

    [JsonIgnore]
    public HapticSettingsBase Owner
    {
        get => _owner;
        // Changing the owner notifies every property derived from its provider, so bound views
        // refresh.
        internal set
        {
            if (Equals(_owner, value)) return;
            _owner = value;
            NotifyChange(() => BlockingMode);
            NotifyChange(() => HasFrequency);
            NotifyChange(() => MaxFrequency);
            NotifyChange(() => MinFrequency);
            NotifyChange(() => Owner);
        }
    }
}
