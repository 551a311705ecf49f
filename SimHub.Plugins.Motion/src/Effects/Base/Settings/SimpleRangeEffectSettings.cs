/*
 * Base for range effects whose input and output scaling live in one ScalingRange, created with
 * both set to 10. The obsolete MaxInputRange and MaxOutputRange only forward to that range.
 */
using PropertyChanged;
using System;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    [AddINotifyPropertyChangedInterface]
    public abstract class SimpleRangeEffectSettings : MotionEffectSettingsBase, ISimpleRangeSettings
    {
        protected SimpleRangeEffectSettings()
        {
            this.ScalingRange = new ScalingRange(this) { Input = 10, Output = 10 };
        }

        [Obsolete("Use ScalingRange instead")]
        public double MaxInputRange
        {
            get => this.ScalingRange.Input;
            // Writes through to ScalingRange.Input, so a value set under the old name ends up in
            // the current range.
            set
            {
                if (this.MaxInputRange == value)
                    return;

                this.ScalingRange.Input = value;
                NotifyPropertyChanged(nameof(this.MaxInputRange));
            }
        }


        [Obsolete("Use ScalingRange instead")]
        public virtual double MaxOutputRange => this.ScalingRange.Output;

        public ScalingRange ScalingRange { get; }
    }
}
