/*
 * Stores traction loss settings for an extra axis: traction loss and velocity input ranges that
 * share one output range, plus controlled velocity, yaw rate sensibility, mode, smoothing, soft
 * bounds, washout, correction curve and acceleration filter. The constructor builds OutputRange
 * first and hands it to both scaling ranges so they share one output. SetMotionUnits sets units
 * per axis, and CopyTLSettingsFrom copies the traction loss tuning from another instance. Setters
 * skip equal values and otherwise notify.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;
using SimHub.Plugins.Motion.Models;
using System;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    using Newtonsoft.Json;

    /// <summary>
    /// Traction loss settings for an extra axis.
    /// </summary>
    public class ExtraAxisTractionLossEffectSettings : MotionEffectSettingsBase, ISmoothingEffectSettings, INotifyPropertyChanged, IMotionEffectSettings, ICorrectionCurve, ISoftLimitSettings, IEffectLimiter, ITractionLossEffectSettings, IDynamicRangeCompressionSettings, IWashoutEffectSettings, IAccelerationEffectSettings
    {
        /// <summary>
        /// This is assigned only in the constructor, where it is bound to the shared OutputRange.
        /// </summary>
        public SharedOutputScalingRange TractionLossRange { get; }
        public SharedOutputScalingRange VelocityRange { get; }
        public OutRange OutputRange { get; }

        /// <summary>
        /// The velocity range uses meters per second and the traction loss range uses degrees for
        /// the given axis.
        /// </summary>
        public void SetMotionUnits(MotionAxis axis)
        {
            VelocityRange.SetMotionUnits(axis, UnitKind.MetersPerSecond);
            TractionLossRange.SetMotionUnits(axis, UnitKind.Degrees);
        }

        /// <summary>
        /// This copies only the input sides of both ranges and the controlled-velocity, yaw, mode
        /// and compensation values. Output range, smoothing, soft bounds, washout, correction
        /// curve, filter and compression are kept. A null argument throws NullReferenceException on
        /// first access.
        /// </summary>
        internal void CopyTLSettingsFrom(ExtraAxisTractionLossEffectSettings settings)
        {
            TractionLossRange.Input = settings.TractionLossRange.Input;
            VelocityRange.Input = settings.VelocityRange.Input;
            // These assignments go through this class's setters, so only values that actually
            // differ raise change notifications.
            ControlledVelocity = settings.ControlledVelocity;
            EnableControlledVelocityMaxRangeReduction = settings.EnableControlledVelocityMaxRangeReduction;
            ControlledVelocityMaxRangeReduction = settings.ControlledVelocityMaxRangeReduction;
            EnableControlledVelocity = settings.EnableControlledVelocity;
            YawRateSensibility = settings.YawRateSensibility;
            TractionLossMode = settings.TractionLossMode;
            UseLowSpeedYawRateDirectionCompensation = settings.UseLowSpeedYawRateDirectionCompensation;
        }

        public AccelerationFilterSettings AccelerationFilter { get; } = new AccelerationFilterSettings();

        public ExtraAxisTractionLossEffectSettings()
        {
            // The output range must exist before the two scaling ranges are built, because both
            // receive this same instance. Reordering would pass them null.
            OutputRange = new OutRange(this);
            TractionLossRange = new SharedOutputScalingRange(this, OutputRange);
            VelocityRange = new SharedOutputScalingRange(this, OutputRange);
        }

        private bool _enableDynamicRangeCompression = false;
        public bool EnableDynamicRangeCompression
        {
            get => _enableDynamicRangeCompression;
            set
            {
                if (_enableDynamicRangeCompression == value) return;

                _enableDynamicRangeCompression = value;

                NotifyPropertyChanged();
            }
        }

        public CorrectionCurve CorrectionCurve { get; } = new CorrectionCurve();
        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();

        private bool _softBounds = true;
        /// <summary>
        /// Whether <see cref="MaxOutputRange"/> is fixed or a <see cref="SoftBoundRange"/> at max from the last value is used.
        /// </summary>
        public bool SoftBounds
        {
            get => _softBounds;
            set
            {
                if (_softBounds == value) return;

                _softBounds = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The default here is 15.
        /// </summary>
        private double _softBoundRange = 15;
        public double SoftBoundRange
        {
            get => _softBoundRange;
            set
            {
                if (_softBoundRange == value) return;

                _softBoundRange = value;

                NotifyPropertyChanged();
            }
        }

        private double _controlledVelocity = 200;

        public double ControlledVelocity
        {
            get => _controlledVelocity;
            set
            {
                if (_controlledVelocity == value) return;

                _controlledVelocity = value;

                // The description is derived from this value, so it is announced as changed too.
                NotifyPropertyChanged(nameof(ControlledVelocityDescription));
                NotifyPropertyChanged();
            }
        }

        private bool _enableControlledVelocityMaxRangeReduction = true;

        public bool EnableControlledVelocityMaxRangeReduction
        {
            get => _enableControlledVelocityMaxRangeReduction;
            set
            {
                if (_enableControlledVelocityMaxRangeReduction == value) return;

                _enableControlledVelocityMaxRangeReduction = value;

                NotifyPropertyChanged();
            }
        }

        private double _controlledVelocityMaxRangeReduction = 70;
        public double ControlledVelocityMaxRangeReduction
        {
            get => _controlledVelocityMaxRangeReduction;
            set
            {
                if (_controlledVelocityMaxRangeReduction == value) return;

                _controlledVelocityMaxRangeReduction = value;

                NotifyPropertyChanged();
            }
        }

        private bool _enableControlledVelocity;

        public bool EnableControlledVelocity
        {
            get => _enableControlledVelocity;
            set
            {
                if (_enableControlledVelocity == value) return;

                _enableControlledVelocity = value;

                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public string ControlledVelocityDescription => $"{ControlledVelocity:0}%/s";

        private double _yawRateSensibility = 30;
        public double YawRateSensibility
        {
            get => _yawRateSensibility;
            set
            {
                if (_yawRateSensibility == value) return;

                _yawRateSensibility = value;

                NotifyPropertyChanged();
            }
        }

        [Obsolete("Use TractionLossRange.Input instead")]
        public double MaxInputRangeTractionLoss { get => TractionLossRange.Input; set { if (MaxInputRangeTractionLoss == value) return; TractionLossRange.Input = value; NotifyPropertyChanged(); } }
        [Obsolete("Use VelocityRange.Input instead")]
        public double MaxInputRangeVelocity { get => VelocityRange.Input; set { if (MaxInputRangeVelocity == value) return; VelocityRange.Input = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// Must not go beyond this value.
        /// Use <see cref="OutputRange"/> Value.
        /// </summary>
        [Obsolete("Use SharedOutput.Value instead")]
        public virtual double MaxOutputRange => OutputRange.Value;

        /// <summary>
        /// With no initializer, the mode starts at the enum's default (zero) value.
        /// </summary>
        private TractionLossMode _tractionLossMode;

        /// <summary>
        /// Traction loss mode.
        /// </summary>
        public TractionLossMode TractionLossMode
        {
            get => _tractionLossMode;
            set
            {
                if (_tractionLossMode == value) return;

                _tractionLossMode = value;

                NotifyPropertyChanged();
            }
        }

        private bool _useLowSpeedYawRateDirectionCompensation = true;
        public bool UseLowSpeedYawRateDirectionCompensation
        {
            get => _useLowSpeedYawRateDirectionCompensation;
            set
            {
                if (_useLowSpeedYawRateDirectionCompensation == value) return;

                _useLowSpeedYawRateDirectionCompensation = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The default here is 70.
        /// </summary>
        private double _smoothing = 70d;

        public double Smoothing
        {
            get => _smoothing;
            set
            {
                if (_smoothing == value) return;

                _smoothing = value;

                NotifyPropertyChanged();
            }
        }

        [System.Obsolete]
        public GammaFilter Filter => CorrectionCurve.GammaFilter;

        [System.Obsolete]
        public bool PostProcessingEnabled
        {
            // This proxies CorrectionCurve.IsEnabled and has no field of its own.
            get => CorrectionCurve.IsEnabled;
            set
            {
                if (PostProcessingEnabled == value) return;

                CorrectionCurve.IsEnabled = value;

                NotifyPropertyChanged();
            }
        }
    }
}
