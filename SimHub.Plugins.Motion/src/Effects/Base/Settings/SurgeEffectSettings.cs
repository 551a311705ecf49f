/*
 * Holds surge effect settings as one flat type derived directly from SimpleRangeEffectSettings. It
 * carries its own smoothing, soft bounds, dynamic range compression, washout, acceleration filter,
 * correction curve, separate negative/positive scaling and a ForwardWhenBraking direction flag.
 * Every setter first compares with the current value and calls NotifyPropertyChanged only on a
 * change. The obsolete properties forward to SeparateScalingRange or CorrectionCurve, so they and
 * the nested objects always agree. The constructor then replaces the base defaults for scaling and
 * smoothing.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SurgeEffectSettings : SimpleRangeEffectSettings, ISmoothingEffectSettings, IMotionEffectSettings, ICorrectionCurve, ISoftLimitSettings, IEffectLimiter, IAccelerationEffectSettings, IDynamicRangeCompressionSettings, IWashoutEffectSettings, INegativePositiveRangeSettings
    {
        /// <summary>
        /// These backing fields repeat the defaults of the layered base types: compression off,
        /// smoothing 50, and soft bounds on with range 15. The constructor later raises smoothing
        /// to 70. ForwardWhenBraking starts as true.
        /// </summary>
        private bool forwardWhenBraking = true;

        private bool enableDynamicRangeCompression = false;

        private double smoothing = 50.0;

        private bool softBounds = true;

        private double softBoundRange = 15.0;

        /// <summary>
        /// The three nested settings objects are created with the instance and have no setters, so
        /// callers edit them in place.
        /// </summary>
        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();

        public AccelerationFilterSettings AccelerationFilter { get; } = new AccelerationFilterSettings();

        public CorrectionCurve CorrectionCurve { get; } = new CorrectionCurve();

        public bool ForwardWhenBraking
        {
            get
            {
                return forwardWhenBraking;
            }
            set
            {
                if (forwardWhenBraking == value)
                {
                    return;
                }
                forwardWhenBraking = value;
                NotifyPropertyChanged("ForwardWhenBraking");
            }
        }

        /// <summary>
        /// The five obsolete properties below map flat names onto SeparateScalingRange: Negative
        /// and Positive Input and Output, plus IsEnabled. Each one compares through its own getter,
        /// so the check reflects the nested object's current value.
        /// </summary>
        [System.Obsolete]
        public double MaxInputRangeNegative
        {
            get
            {
                return SeparateScalingRange.Negative.Input;
            }
            set
            {
                if (MaxInputRangeNegative == value)
                {
                    return;
                }

                SeparateScalingRange.Negative.Input = value;
                NotifyPropertyChanged(nameof(MaxInputRangeNegative));
            }
        }

        [System.Obsolete]
        public double MaxInputRangePositive
        {
            get
            {
                return SeparateScalingRange.Positive.Input;
            }
            set
            {
                if (MaxInputRangePositive == value)
                {
                    return;
                }

                SeparateScalingRange.Positive.Input = value;
                NotifyPropertyChanged(nameof(MaxInputRangePositive));
            }
        }

        [System.Obsolete]
        public double MaxOutputRangeNegative
        {
            get
            {
                return SeparateScalingRange.Negative.Output;
            }
            set
            {
                if (MaxOutputRangeNegative == value)
                {
                    return;
                }

                SeparateScalingRange.Negative.Output = value;
                NotifyPropertyChanged(nameof(MaxOutputRangeNegative));
            }
        }

        [System.Obsolete]
        public double MaxOutputRangePositive
        {
            get
            {
                return SeparateScalingRange.Positive.Output;
            }
            set
            {
                if (MaxOutputRangePositive == value)
                {
                    return;
                }

                SeparateScalingRange.Positive.Output = value;
                NotifyPropertyChanged(nameof(MaxOutputRangePositive));
            }
        }

        [System.Obsolete]
        public bool SeparatePositiveNegative
        {
            get
            {
                return SeparateScalingRange.IsEnabled;
            }
            set
            {
                if (SeparatePositiveNegative == value)
                {
                    return;
                }

                SeparateScalingRange.IsEnabled = value;
                NotifyPropertyChanged(nameof(SeparatePositiveNegative));
            }
        }

        /// <summary>
        /// This property is getter-only and is assigned once in the constructor, with this object
        /// passed in as its owner.
        /// </summary>
        public SeparateScalingRange SeparateScalingRange { get; }

        public bool EnableDynamicRangeCompression
        {
            get
            {
                return enableDynamicRangeCompression;
            }
            set
            {
                if (enableDynamicRangeCompression == value)
                {
                    return;
                }

                enableDynamicRangeCompression = value;
                NotifyPropertyChanged("EnableDynamicRangeCompression");
            }
        }

        /// <summary>
        /// A read-only shortcut to CorrectionCurve.GammaFilter.
        /// </summary>
        [System.Obsolete]
        public GammaFilter Filter
        {
            get
            {
                return CorrectionCurve.GammaFilter;
            }
        }

        [System.Obsolete]
        public bool PostProcessingEnabled
        {
            get
            {
                return CorrectionCurve.IsEnabled;
            }
            set
            {
                if (PostProcessingEnabled == value)
                {
                    return;
                }
                CorrectionCurve.IsEnabled = value;
                NotifyPropertyChanged("PostProcessingEnabled");
            }
        }

        public double Smoothing
        {
            get
            {
                return smoothing;
            }

            set
            {
                if (smoothing == value)
                {
                    return;
                }

                smoothing = value;
                NotifyPropertyChanged("Smoothing");
            }
        }

        /// <summary>
        /// SoftBounds and SoftBoundRange mirror the soft-limit properties of
        /// SimpleRangeEffectSettingsSmoothing and use the same defaults.
        /// </summary>
        public bool SoftBounds
        {
            get
            {
                return softBounds;
            }
            set
            {
                if (softBounds == value)
                {
                    return;
                }

                softBounds = value;
                NotifyPropertyChanged("SoftBounds");
            }
        }

        public double SoftBoundRange
        {
            get
            {
                return softBoundRange;
            }
            set
            {
                // Uses exact double comparison. For example, setting 15.0 over 15.0 raises
                // nothing, while 15.0 to 15.5 raises SoftBoundRange.
                if (softBoundRange == value)
                {
                    return;
                }

                softBoundRange = value;
                NotifyPropertyChanged("SoftBoundRange");
            }
        }

        public SurgeEffectSettings()
        {
            // Created here because the property is getter-only; the owning settings object is
            // passed in.
            SeparateScalingRange = new SeparateScalingRange(this);
            // ScalingRange comes from the base type; surge sets its input to 12 and its output to
            // 5 in place of the base defaults.
            ScalingRange.Input = 12.0;
            ScalingRange.Output = 5.0;
            // Goes through the setter. The field starts at 50, so assigning 70 counts as a change
            // and raises a Smoothing notification during construction.
            Smoothing = 70.0;
        }
    }
}
