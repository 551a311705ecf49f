/*
 * Builds on the simple range settings with a smoothing amount and a correction curve; the
 * soft-bound, acceleration and washout layers stack on top of it. Smoothing defaults to 50 and
 * raises a notification only when it changes. The two obsolete members read the curve's gamma
 * filter and read or write its enabled flag.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SimpleRangeEffectSettingsSmoothingGamma : SimpleRangeEffectSettings, ISmoothingEffectSettings, IMotionEffectSettings, ICorrectionCurve
    {
        private double smoothing = 50.0;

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
        /// The curve is created with the instance and never replaced, so both obsolete members
        /// always reach the same curve.
        /// </summary>
        public CorrectionCurve CorrectionCurve { get; } = new CorrectionCurve();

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
    }
}
