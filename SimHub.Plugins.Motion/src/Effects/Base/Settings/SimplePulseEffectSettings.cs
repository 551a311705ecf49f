/*
 * Describes a pulse either as one flat duration or, when UseAdvancedShape is set, as ramp-up, hold
 * and ramp-down phases with their own durations. The Get methods pick which fields apply to the
 * current mode. In simple mode there is no ramp-up, and the ramp-down is a duration the caller
 * passes in. Each setter returns early on an unchanged value and otherwise raises a change
 * notification.
 */
using PropertyChanged;
using System;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class SimplePulseEffectSettings : MotionEffectSettingsBase
    {
        private double maxOutputRange = 10;
        private double pulseDuration = 10;
        private bool useAdvancedShape = false;
        private double advancedRampUpDuration = 0;
        private double advancedPulseDuration = 10;
        private double advancedRampDownDuration = 300;

        [Obsolete]
        public double MaxOutputRange { get => maxOutputRange; set { if (maxOutputRange == value) return; maxOutputRange = value; NotifyPropertyChanged("MaxOutputRange"); } }
        public virtual double PulseDuration { get => pulseDuration; set { if (pulseDuration == value) return; pulseDuration = value; NotifyPropertyChanged("PulseDuration"); } }

        public bool UseAdvancedShape { get => useAdvancedShape; set { if (useAdvancedShape == value) return; useAdvancedShape = value; NotifyPropertyChanged("UseAdvancedShape"); } }
        public virtual double AdvancedPulseDuration { get => advancedPulseDuration; set { if (advancedPulseDuration == value) return; advancedPulseDuration = value; NotifyPropertyChanged("AdvancedPulseDuration"); } }
        public virtual double AdvancedRampUpDuration { get => advancedRampUpDuration; set { if (advancedRampUpDuration == value) return; advancedRampUpDuration = value; NotifyPropertyChanged("AdvancedRampUpDuration"); } }
        public virtual double AdvancedRampDownDuration { get => advancedRampDownDuration; set { if (advancedRampDownDuration == value) return; advancedRampDownDuration = value; NotifyPropertyChanged("AdvancedRampDownDuration"); } }

        /// <summary>
        /// Time the pulse stays up, ramp-up included: in simple mode PulseDuration; in advanced
        /// mode, with ramp-up 20 and pulse 10, it is 30.
        /// </summary>
        public double GetHighDuration()
        {
            if (!this.UseAdvancedShape)
                return this.PulseDuration;

            return this.AdvancedPulseDuration + this.AdvancedRampUpDuration;
        }

        /// <summary>
        /// In simple mode the pulse starts at full height, so the ramp-up is 0.
        /// </summary>
        internal double GetRampUpDuration()
        {
            if (!this.UseAdvancedShape)
                return 0;

            return this.AdvancedRampUpDuration;
        }

        internal double GetPulseDuration()
        {
            if (!this.UseAdvancedShape)
                return this.PulseDuration;

            return this.AdvancedPulseDuration;
        }

        /// <summary>
        /// In simple mode the caller's default exit duration is used; in advanced mode the stored
        /// ramp-down, 300 by default, is used instead.
        /// </summary>
        internal double GetRampDownDuration(double defaultExitDuration)
        {
            if (!this.UseAdvancedShape)
                return defaultExitDuration;

            return this.AdvancedRampDownDuration;
        }
    }
}
