/*
 * Adds a dynamic range compression switch, off by default, to the smoothing, soft-bound and
 * acceleration filter settings. Many of the effect settings in this folder derive from this type.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SimpleRangeEffectSettingsSmoothingAccelerationAutoRange : SimpleRangeEffectSettingsSmoothingAcceleration, IEffectLimiter, IDynamicRangeCompressionSettings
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
                // Returning early means that assigning the same value again does not raise the
                // change event.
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
