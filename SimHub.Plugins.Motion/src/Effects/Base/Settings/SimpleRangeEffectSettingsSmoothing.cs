/*
 * Adds soft-bound limiting to the smoothing and correction-curve settings: a switch that is on by
 * default, and a range value that defaults to 15. Both setters store the new value and call
 * NotifyPropertyChanged only when it differs from the current one.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SimpleRangeEffectSettingsSmoothing : SimpleRangeEffectSettingsSmoothingGamma, ISoftLimitSettings, IEffectLimiter
    {
        private bool softBounds = true;

        private double softBoundRange = 15.0;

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
                // This is an exact double comparison, so a value that differs by any amount, even
                // rounding noise, counts as a change and raises a notification.
                if (softBoundRange == value)
                {
                    return;
                }

                softBoundRange = value;
                NotifyPropertyChanged("SoftBoundRange");
            }
        }
    }
}
