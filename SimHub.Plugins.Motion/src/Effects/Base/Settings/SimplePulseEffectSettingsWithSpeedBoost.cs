/*
 * Adds speed-boost fields to the pulse settings and fulfils ISpeedBoostSettings, so GetBoost can
 * read them. By default the boost is off, with value 50 and speed 70.
 */
using PropertyChanged;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class SimplePulseEffectSettingsWithSpeedBoost : SimplePulseEffectSettings, ISpeedBoostSettings
    {
        private double boostValue = 50;
        public double BoostValue { get => boostValue; set { if (boostValue == value) return; boostValue = value; NotifyPropertyChanged("BoostValue"); } }

        private double boostSpeed = 70;
        public double BoostSpeed { get => boostSpeed; set { if (boostSpeed == value) return; boostSpeed = value; NotifyPropertyChanged("BoostSpeed"); } }

        private bool enableSpeedBoost = false;
        /// <summary>
        /// While this is false, GetBoost returns 1 whatever BoostValue and BoostSpeed are set to.
        /// </summary>
        public bool EnableSpeedBoost { get => enableSpeedBoost; set { if (enableSpeedBoost == value) return; enableSpeedBoost = value; NotifyPropertyChanged("EnableSpeedBoost"); } }
    }
}
