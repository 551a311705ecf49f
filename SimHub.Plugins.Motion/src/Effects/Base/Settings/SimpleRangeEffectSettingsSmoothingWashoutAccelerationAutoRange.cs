/*
 * Adds a dynamic range compression switch, off by default, on top of the washout, smoothing and
 * acceleration filter settings. RollEffectSettings uses this type unchanged.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SimpleRangeEffectSettingsSmoothingWashoutAccelerationAutoRange : SimpleRangeEffectSettingsSmoothingWashoutAcceleration, IEffectLimiter, IDynamicRangeCompressionSettings
    {
        private bool enableDynamicRangeCompression = false;

        public bool EnableDynamicRangeCompression
        {
            get
            {
                return enableDynamicRangeCompression;
            }

            set
            {
                // Only a real change stores the value and calls NotifyPropertyChanged with the
                // property's name.
                if (enableDynamicRangeCompression == value)
                {
                    return;
                }
                enableDynamicRangeCompression = value;
                NotifyPropertyChanged("EnableDynamicRangeCompression");
            }
        }
    }
}
