/*
 * Extends the pitch-rate settings with one persisted flag, UseTrackProfilerAdjustment. The flag
 * defaults to false and raises a change notification only when its value actually changes.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class PitchSettings : PitchRateSettings
    {
        private bool useTrackProfilerAdjustment = false;

        public bool UseTrackProfilerAdjustment
        {
            get
            {
                return useTrackProfilerAdjustment;
            }
            set
            {
                if (useTrackProfilerAdjustment == value)
                {
                    return;
                }
                useTrackProfilerAdjustment = value;
                NotifyPropertyChanged(nameof(UseTrackProfilerAdjustment));
            }
        }

    }
}
