/*
 * Holds suspension effect settings. These include the simple range and correction-curve options
 * from its base, plus a down-sampling switch and frequency, and a speed boost switch with a boost
 * value and speed. Each setter stores only a changed value and passes the property's public name
 * to NotifyPropertyChanged. That name can differ from the backing field's name.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SuspensionEffectSettings : SimpleRangeEffectSettingsGamma, ISpeedBoostSettings, IDownSamplingSettings
    {
        /// <summary>
        /// Both switches default to false.
        /// </summary>
        private bool enableDownSampling;

        private bool enableSpeedBoost;

        /// <summary>
        /// Backs DownSamplingFrequency, which defaults to 30.
        /// </summary>
        private double boosterFrequency = 30.0;

        /// <summary>
        /// BoostValue defaults to 50, and BoostSpeed, stored in boothSpeed, defaults to 70.
        /// </summary>
        private double boostValue = 50.0;

        private double boothSpeed = 70.0;

        public bool EnableDownSampling
        {
            get
            {
                return enableDownSampling;
            }
            set
            {
                if (enableDownSampling == value)
                {
                    return;
                }

                enableDownSampling = value;
                NotifyPropertyChanged("EnableDownSampling");
            }
        }

        public double DownSamplingFrequency
        {
            get
            {
                return boosterFrequency;
            }
            set
            {
                // Both the check and the store use boosterFrequency, while the notification names
                // DownSamplingFrequency.
                if (this.boosterFrequency == value)
                {
                    return;
                }

                this.boosterFrequency = value;
                NotifyPropertyChanged("DownSamplingFrequency");
            }
        }

        public double BoostValue
        {
            get
            {
                return boostValue;
            }
            set
            {
                if (boostValue == value)
                {
                    return;
                }

                boostValue = value;
                NotifyPropertyChanged("BoostValue");
            }
        }

        public double BoostSpeed
        {
            get
            {
                return boothSpeed;
            }
            set
            {
                if (boothSpeed == value)
                {
                    return;
                }

                boothSpeed = value;
                NotifyPropertyChanged("BoostSpeed");
            }
        }

        /// <summary>
        /// Off by default; toggling it does not notify BoostValue or BoostSpeed, which keep their
        /// stored values.
        /// </summary>
        public bool EnableSpeedBoost
        {
            get
            {
                return enableSpeedBoost;
            }
            set
            {
                if (enableSpeedBoost == value)
                {
                    return;
                }

                enableSpeedBoost = value;
                NotifyPropertyChanged("EnableSpeedBoost");
            }
        }
    }
}
