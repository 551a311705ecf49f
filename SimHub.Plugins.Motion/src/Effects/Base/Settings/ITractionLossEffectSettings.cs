/*
 * Combines the smoothing, correction curve, soft limit, limiter, range compression and washout
 * contracts. On top of them it adds a mode choice between TractionLoss and LateralVelocity, two
 * shared output ranges, and controlled-velocity values, each with its own enable flag. It also
 * holds low-speed yaw-rate settings.
 */
using SimHub.Plugins.Motion.Contracts;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public interface ITractionLossEffectSettings : 
    ISmoothingEffectSettings, INotifyPropertyChanged, IMotionEffectSettings, 
    ICorrectionCurve, ISoftLimitSettings, IEffectLimiter, IDynamicRangeCompressionSettings, IWashoutEffectSettings
{
    TractionLossMode TractionLossMode { get; set; }

    SharedOutputScalingRange TractionLossRange { get; }
    SharedOutputScalingRange VelocityRange { get; }
    double ControlledVelocity { get; set; }
    string ControlledVelocityDescription { get; }
    double ControlledVelocityMaxRangeReduction { get; set; }
    bool EnableControlledVelocityMaxRangeReduction { get; set; }
    bool EnableControlledVelocity { get; set; }
    bool UseLowSpeedYawRateDirectionCompensation { get; set; }
    double YawRateSensibility { get; set; }
}
