/*
 * Rumble-strip pulse settings that add a minimum gap between pulses, 10 by default, and notify
 * listeners when it changes.
 */
using PropertyChanged;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class RumbleStripEffectSettings : SimplePulseEffectSettings
    {
        private double minimumPulseIntervalMS = 10;

        public double MinimumPulseIntervalMS { get => minimumPulseIntervalMS; set { if (minimumPulseIntervalMS == value) return; minimumPulseIntervalMS = value; NotifyPropertyChanged("MinimumPulseIntervalMS"); } }
    }
}
