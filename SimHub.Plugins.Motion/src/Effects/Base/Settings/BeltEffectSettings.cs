/*
 * Stores user settings for a belt effect: dynamic range compression, a correction curve,
 * smoothing, soft bounds and an acceleration filter. Each setter returns early when the value is
 * unchanged and otherwise raises NotifyPropertyChanged, so bindings only see real changes. The
 * constructor sets the scaling range to input 15 and output 100. After loading, Deserialized folds
 * any output other than 100 into Gain and pins the output back to 100.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class BeltEffectSettings : SimpleRangeEffectSettings, ISmoothingEffectSettings, INotifyPropertyChanged, IMotionEffectSettings, ICorrectionCurve, ISoftLimitSettings, IEffectLimiter, IAccelerationEffectSettings, IDynamicRangeCompressionSettings
    {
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
        private double _smoothing = 50d;
        private bool _softBounds = true;
        private double _softBoundRange = 5;

        public AccelerationFilterSettings AccelerationFilter { get; } = new AccelerationFilterSettings();

        public BeltEffectSettings()
        {
            ScalingRange.Input = 15;
            ScalingRange.Output = 100;
        }

        protected override void Deserialized()
        {
            // Settings whose output is already 100 are left alone, so their Gain is not rescaled.
            if (ScalingRange.Output != 100)
            {
                // The old output percentage becomes a factor on Gain, which is capped at 100
                // first. For example, output 50 with Gain 80 gives 0.5 * 80 = 40.
                Gain = ScalingRange.Output / 100 * System.Math.Min(Gain, 100d);
                ScalingRange.Output = 100d;
                // An output above 100 can push Gain past 100, so it is capped again. For example,
                // output 150 with Gain 90 gives 135, which becomes 100.
                Gain = System.Math.Min(Gain, 100d);
            }
        }

        [System.Obsolete("Always 100 on belt")]
        public override double MaxOutputRange => base.MaxOutputRange;

        [System.Obsolete]
        public GammaFilter Filter => CorrectionCurve.GammaFilter;

        [System.Obsolete]
        public bool PostProcessingEnabled
        {
            // There is no backing field here; the state lives in CorrectionCurve.IsEnabled.
            get => CorrectionCurve.IsEnabled;
            set
            {
                // The comparison reads through the getter, so a value equal to the curve's current
                // state raises no notification.
                if (PostProcessingEnabled == value) return;

                CorrectionCurve.IsEnabled = value;

                NotifyPropertyChanged();
            }
        }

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

        /// <summary>
        /// Whether <see cref="MaxOutputRange"/> is fixed or a variable <see cref="SoftBoundRange"/> at max from the last value is used.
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
    }
}
