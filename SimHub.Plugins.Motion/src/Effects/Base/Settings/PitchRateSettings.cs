/*
 * Holds pitch-rate settings: the range, smoothing, acceleration and compression options from its
 * base, a washout settings object, and a SeparateScalingRange that splits input and output scaling
 * into negative and positive sides. Five obsolete properties expose that range's fields under flat
 * names. Each one reads and writes straight through to SeparateScalingRange, so both paths always
 * show the same values. The constructor must build SeparateScalingRange before any of those
 * properties are used.
 */
using SimHub.Plugins.Motion.Contracts;
using System;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class PitchRateSettings : SimpleRangeEffectSettingsSmoothingAccelerationAutoRange, IWashoutEffectSettings, IMotionEffectSettings, INegativePositiveRangeSettings
    {
        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();

        /// <summary>
        /// Forwards to SeparateScalingRange.Negative.Input; the Obsolete attribute makes any new
        /// code that uses it raise a compiler warning.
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
                // Compares through the getter, so the check sees the value currently held in
                // SeparateScalingRange rather than a separate field.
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

        /// <summary>
        /// Maps to SeparateScalingRange.IsEnabled in the same way as the four range values above.
        /// </summary>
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

        public SeparateScalingRange SeparateScalingRange { get; }

        public PitchRateSettings() : base()
        {
            // Passing this gives the range a reference to the settings object that owns it; the
            // getter-only property can only be assigned here in the constructor.
            SeparateScalingRange = new SeparateScalingRange(this);
        }
    }
}
