/*
 * Holds one motion-compensation channel's settings: an enable switch, plus on/off switches, mix
 * factors, gains and smoothing for a physical and a platform sensor, and an expected gain and
 * smoothing. Newtonsoft serializes these settings. Fixed identity values, availability values and
 * every derived warning flag are marked JsonIgnore. The warning flags are computed on each read
 * from thresholds and the availability values, so each setter raises PropertyChanged for the flags
 * it affects as well as for itself. Action name strings are built from Code, and subclasses supply
 * preset ActuatorLag limits.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData;

public abstract partial class FilterItem(string code, bool hasPhysicalInput, bool hasPlatformSensor, string friendlyName)
    : INotifyPropertyChanged
{
    /// <summary>
    /// Each subclass supplies its own instance with preset limits and there is no setter. It has no
    /// JsonIgnore, so Newtonsoft includes it when serializing.
    /// </summary>
    public abstract ActuatorLag ActuatorLag { get; }

    private bool _scaleSideEffects;

    /// <summary>
    /// Not saved; it only feeds ScaleWarning, which is why that name is raised alongside this one
    /// when it changes.
    /// </summary>
    [JsonIgnore]
    public bool ScaleSideEffects
    {
        get => _scaleSideEffects;
        set
        {
            if (_scaleSideEffects != value)
            {
                _scaleSideEffects = value;
                OnPropertyChanged(nameof(ScaleWarning));
                OnPropertyChanged(nameof(ScaleSideEffects));
            }
        }
    }


    /// <summary>
    /// All action names share the same prefix and differ only by Code, so a Code of c gives
    /// "MotionCompensationComponent.c.ToggleEnabled". Two items with the same Code would produce
    /// identical names.
    /// </summary>
    [JsonIgnore] public string ActionNameToggleEnabled => $"MotionCompensationComponent.{Code}.ToggleEnabled";

    [JsonIgnore] public string ActionNameTargetScaleIncrement => $"MotionCompensationComponent.{Code}.TargetScaleIncrement";

    [JsonIgnore] public string ActionNameTargetScaleDecrement => $"MotionCompensationComponent.{Code}.TargetScaleDecrement";

    [JsonIgnore] public string ActionNameTargetSmoothingIncrement => $"MotionCompensationComponent.{Code}.TargetSmoothingIncrement";

    [JsonIgnore] public string ActionNameTargetSmoothingDecrement => $"MotionCompensationComponent.{Code}.TargetSmoothingDecrement";

    [JsonIgnore] public string ActionNameSensorEnabledToggle => $"MotionCompensationComponent.{Code}.SensorEnabledToggle";

    [JsonIgnore] public string ActionNameSensorMixValueIncrement => $"MotionCompensationComponent.{Code}.SensorMixValueIncrement";

    [JsonIgnore] public string ActionNameSensorMixValueDecrement => $"MotionCompensationComponent.{Code}.SensorMixValueDecrement";

    [JsonIgnore] public string ActionNameSensorSmoothingIncrement => $"MotionCompensationComponent.{Code}.SensorSmoothingIncrement";

    [JsonIgnore] public string ActionNameSensorSmoothingDecrement => $"MotionCompensationComponent.{Code}.SensorSmoothingDecrement";

    [JsonIgnore] public string ActionNameSensorScaleIncrement => $"MotionCompensationComponent.{Code}.SensorScaleIncrement";

    [JsonIgnore] public string ActionNameSensorScaleDecrement => $"MotionCompensationComponent.{Code}.SensorScaleDecrement";

    [JsonIgnore] public string ActionNamePlatformEnabledToggle => $"MotionCompensationComponent.{Code}.PlatformEnabledToggle";

    [JsonIgnore] public string ActionNamePlatformMixValueIncrement => $"MotionCompensationComponent.{Code}.PlatformMixValueIncrement";

    [JsonIgnore] public string ActionNamePlatformMixValueDecrement => $"MotionCompensationComponent.{Code}.PlatformMixValueDecrement";

    [JsonIgnore] public string ActionNamePlatformSmoothingIncrement => $"MotionCompensationComponent.{Code}.PlatformSmoothingIncrement";

    [JsonIgnore] public string ActionNamePlatformSmoothingDecrement => $"MotionCompensationComponent.{Code}.PlatformSmoothingDecrement";

    [JsonIgnore] public string ActionNamePlatformScaleIncrement => $"MotionCompensationComponent.{Code}.PlatformScaleIncrement";

    [JsonIgnore] public string ActionNamePlatformScaleDecrement => $"MotionCompensationComponent.{Code}.PlatformScaleDecrement";

    [JsonIgnore] public string ActionNameSpeedLimiterToggleEnabled => $"MotionCompensationComponent.{Code}.SpeedLimiterToggleEnabled";

    [JsonIgnore] public string ActionNameSpeedLimiterMaxVelocityIncrement => $"MotionCompensationComponent.{Code}.SpeedLimiterMaxVelocityIncrement";

    [JsonIgnore] public string ActionNameSpeedLimiterMaxVelocityDecrement => $"MotionCompensationComponent.{Code}.SpeedLimiterMaxVelocityDecrement";

    [JsonIgnore] public string ActionNameSpeedLimiterAccelerationIncrement => $"MotionCompensationComponent.{Code}.SpeedLimiterAccelerationIncrement";

    [JsonIgnore] public string ActionNameSpeedLimiterAccelerationDecrement => $"MotionCompensationComponent.{Code}.SpeedLimiterAccelerationDecrement";

    /// <summary>
    /// Code, HasPhysicalInput, HasPlatformSensor and FriendlyName come from the primary constructor
    /// and never change afterwards, so flags that read the Has values change only through the other
    /// inputs.
    /// </summary>
    [JsonIgnore] public string Code { get; } = code;
    [JsonIgnore] public bool HasPhysicalInput { get; } = hasPhysicalInput;
    [JsonIgnore] public bool HasPlatformSensor { get; } = hasPlatformSensor;

    [JsonIgnore] private bool _platformSensorAvailable;

    /// <summary>
    /// Settable only from inside this assembly. PlatformGainFarAway, HighPlatformSmoothing and
    /// LowPlatformMix all require it, so a change re-raises those three flags.
    /// </summary>
    [JsonIgnore]
    public bool PlatformSensorAvailable
    {
        get => _platformSensorAvailable;
        internal set
        {
            if (_platformSensorAvailable != value)
            {
                _platformSensorAvailable = value;
                OnPropertyChanged(nameof(PlatformGainFarAway));
                OnPropertyChanged(nameof(HighPlatformSmoothing));
                OnPropertyChanged(nameof(LowPlatformMix));
                OnPropertyChanged(nameof(PlatformSensorAvailable));
            }
        }
    }

    [JsonIgnore] private bool _phyiscalSensorAvailable;

    /// <summary>
    /// Also settable only inside the assembly; no derived flag here reads it, so only its own name
    /// is raised.
    /// </summary>
    [JsonIgnore]
    public bool PhyiscalSensorAvailable
    {
        get => _phyiscalSensorAvailable;
        internal set
        {
            if (_phyiscalSensorAvailable != value)
            {
                _phyiscalSensorAvailable = value;
                OnPropertyChanged(nameof(PhyiscalSensorAvailable));
            }
        }
    }

    [JsonIgnore] public string FriendlyName { get; } = friendlyName;

    private bool _isUIExpanded;

    /// <summary>
    /// Has no JsonIgnore, so the expanded state is serialized along with the settings.
    /// </summary>
    public bool IsUIExpanded
    {
        get => _isUIExpanded;
        set
        {
            if (_isUIExpanded != value)
            {
                _isUIExpanded = value;
                OnPropertyChanged(nameof(IsUIExpanded));
            }
        }
    }

    /// <summary>
    /// Defaults to true, like both sensor switches below.
    /// </summary>
    private bool _isEnabled = true;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled != value)
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }

    private bool _enablePhysicalSensor = true;

    /// <summary>
    /// Every physical-sensor flag requires this switch, so toggling it re-raises all of them plus
    /// ScaleWarning, which reads PhysicalGainFarAway.
    /// </summary>
    public bool EnablePhysicalSensor
    {
        get => _enablePhysicalSensor;
        set
        {
            if (_enablePhysicalSensor != value)
            {
                _enablePhysicalSensor = value;
                OnPropertyChanged(nameof(PhysicalGainFarAway));
                OnPropertyChanged(nameof(HighSensorSmoothing));
                OnPropertyChanged(nameof(HasSensorSmoothing));
                OnPropertyChanged(nameof(LowSensorMix));
                OnPropertyChanged(nameof(ScaleWarning));
                OnPropertyChanged(nameof(EnablePhysicalSensor));
            }
        }
    }

    private bool _enablePlatformSensor = true;

    /// <summary>
    /// Same pattern for the platform side: each platform flag and ScaleWarning depend on this
    /// switch.
    /// </summary>
    public bool EnablePlatformSensor
    {
        get => _enablePlatformSensor;
        set
        {
            if (_enablePlatformSensor != value)
            {
                _enablePlatformSensor = value;
                OnPropertyChanged(nameof(PlatformGainFarAway));
                OnPropertyChanged(nameof(HighPlatformSmoothing));
                OnPropertyChanged(nameof(LowPlatformMix));
                OnPropertyChanged(nameof(ScaleWarning));
                OnPropertyChanged(nameof(EnablePlatformSensor));
            }
        }
    }

    /// <summary>
    /// Defaults to 90, above the 50 threshold of LowSensorMix, so a fresh item shows no low-mix
    /// warning.
    /// </summary>
    private double _physicalFactor = 90;

    public double PhysicalFactor
    {
        get => _physicalFactor;
        set
        {
            if (_physicalFactor != value)
            {
                _physicalFactor = value;
                OnPropertyChanged(nameof(LowSensorMix));
                OnPropertyChanged(nameof(PhysicalFactor));
            }
        }
    }

    /// <summary>
    /// Defaults to 100; LowPlatformMix turns on only below 50.
    /// </summary>
    private double _platformFactor = 100;

    public double PlatformFactor
    {
        get => _platformFactor;
        set
        {
            if (_platformFactor != value)
            {
                _platformFactor = value;
                OnPropertyChanged(nameof(LowPlatformMix));
                OnPropertyChanged(nameof(PlatformFactor));
            }
        }
    }

    private double _expectedSmoothing;

    /// <summary>
    /// Only HighTargetSmoothing reads it, with a threshold of 50.
    /// </summary>
    public double ExpectedSmoothing
    {
        get => _expectedSmoothing;
        set
        {
            if (_expectedSmoothing != value)
            {
                _expectedSmoothing = value;
                OnPropertyChanged(nameof(HighTargetSmoothing));
                OnPropertyChanged(nameof(ExpectedSmoothing));
            }
        }
    }

    private double _expectedGain = 100;

    /// <summary>
    /// Three names are raised: the derived far-away flag, ScaleWarning that reads it, and the
    /// property itself.
    /// </summary>
    public double ExpectedGain
    {
        get => _expectedGain;
        set
        {
            if (_expectedGain != value)
            {
                _expectedGain = value;
                OnPropertyChanged(nameof(ExpectedGainFarAway));
                OnPropertyChanged(nameof(ScaleWarning));
                OnPropertyChanged(nameof(ExpectedGain));
            }
        }
    }

    /// <summary>
    /// True when the gain is more than 30 away from 100: 131 or 69 qualify, while 130 and 70 do
    /// not. Unlike the sensor variants, it ignores enable switches.
    /// </summary>
    [JsonIgnore] public bool ExpectedGainFarAway => Math.Abs(ExpectedGain - 100) > 30;

    private double _physicalSmoothing;

    public double PhysicalSmoothing
    {
        get => _physicalSmoothing;
        set
        {
            if (_physicalSmoothing != value)
            {
                _physicalSmoothing = value;
                // HighPlatformSmoothing is also raised from this setter.
                OnPropertyChanged(nameof(HighSensorSmoothing));
                OnPropertyChanged(nameof(HighPlatformSmoothing));
                OnPropertyChanged(nameof(HasSensorSmoothing));
                OnPropertyChanged(nameof(PhysicalSmoothing));
            }
        }
    }

    private double _physicalGain = 100;

    public double PhysicalGain
    {
        get => _physicalGain;
        set
        {
            if (_physicalGain != value)
            {
                _physicalGain = value;
                OnPropertyChanged(nameof(PhysicalGainFarAway));
                OnPropertyChanged(nameof(ScaleWarning));
                OnPropertyChanged(nameof(PhysicalGain));
            }
        }
    }

    private double _platformSmoothing;

    /// <summary>
    /// Feeds HighPlatformSmoothing only.
    /// </summary>
    public double PlatformSmoothing
    {
        get => _platformSmoothing;
        set
        {
            if (_platformSmoothing != value)
            {
                _platformSmoothing = value;
                OnPropertyChanged(nameof(HighPlatformSmoothing));
                OnPropertyChanged(nameof(PlatformSmoothing));
            }
        }
    }

    private double _platformGain = 100;

    public double PlatformGain
    {
        get => _platformGain;
        set
        {
            if (_platformGain != value)
            {
                _platformGain = value;
                OnPropertyChanged(nameof(PlatformGainFarAway));
                OnPropertyChanged(nameof(ScaleWarning));
                OnPropertyChanged(nameof(PlatformGain));
            }
        }
    }

    /// <summary>
    /// Strict comparison: a value of exactly 50 is not high.
    /// </summary>
    [JsonIgnore] public bool HighTargetSmoothing => ExpectedSmoothing > 50;

    /// <summary>
    /// Needs the gain more than 30 from 100, the physical sensor switched on, and the item built
    /// with physical input; any one of these being false clears it.
    /// </summary>
    [JsonIgnore] public bool PhysicalGainFarAway => Math.Abs(PhysicalGain - 100) > 30 && EnablePhysicalSensor && HasPhysicalInput;

    /// <summary>
    /// Adds PlatformSensorAvailable to the conditions, so the flag stays false until the assembly
    /// marks the sensor available.
    /// </summary>
    [JsonIgnore] public bool PlatformGainFarAway => Math.Abs(PlatformGain - 100) > 30 && EnablePlatformSensor && HasPlatformSensor && PlatformSensorAvailable;

    /// <summary>
    /// Set when scaling has side effects here and one of the gains is far from 100.
    /// </summary>
    [JsonIgnore] public bool ScaleWarning => ScaleSideEffects && (ExpectedGainFarAway || PhysicalGainFarAway || PlatformGainFarAway);

    /// <summary>
    /// The thresholds differ per source: physical smoothing counts as high above 20, platform
    /// smoothing above 30.
    /// </summary>
    [JsonIgnore] public bool HighSensorSmoothing => PhysicalSmoothing > 20 && EnablePhysicalSensor && HasPhysicalInput;

    [JsonIgnore] public bool HighPlatformSmoothing => PlatformSmoothing > 30 && EnablePlatformSensor && HasPlatformSensor && PlatformSensorAvailable;

    /// <summary>
    /// True for any positive smoothing, so 0.5 sets it while HighSensorSmoothing needs more than
    /// 20.
    /// </summary>
    [JsonIgnore] public bool HasSensorSmoothing => PhysicalSmoothing > 0 && EnablePhysicalSensor && HasPhysicalInput;

    /// <summary>
    /// With the defaults (factors 90 and 100, gains 100, smoothing 0), this and every other warning
    /// flag evaluates false.
    /// </summary>
    [JsonIgnore] public bool LowSensorMix => PhysicalFactor < 50 && EnablePhysicalSensor && HasPhysicalInput;

    [JsonIgnore] public bool LowPlatformMix => PlatformFactor < 50 && EnablePlatformSensor && HasPlatformSensor && PlatformSensorAvailable;

    /// <summary>
    /// Defaults to visible, can only be changed from inside this assembly, and is not serialized.
    /// </summary>
    private bool _isVisible = true;

    [JsonIgnore]
    public bool IsVisible
    {
        get => _isVisible;
        internal set
        {
            if (_isVisible != value)
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Setters call this only when the value really changed. The derived flags have no backing
    /// field, so setters must name them here explicitly or bound views would keep stale values.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
