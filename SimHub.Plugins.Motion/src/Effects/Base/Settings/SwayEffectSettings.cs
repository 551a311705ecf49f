/*
 * Holds sway effect settings: the range, smoothing, acceleration and compression options from its
 * base, a washout settings object, and two independent flags for outward and perceptual forces.
 * Each flag raises its change notification only when its value changes.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SwayEffectSettings : SimpleRangeEffectSettingsSmoothingAccelerationAutoRange, IWashoutEffectSettings, IMotionEffectSettings
    {
        /// <summary>
        /// OutwardForces starts on and PerceptualForces starts off; setting one never changes the
        /// other.
        /// </summary>
        private bool outwardForces = true;

        private bool perceptualForces = false;

        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();

        public bool OutwardForces
        {
            get
            {
                return outwardForces;
            }
            set
            {
                if (outwardForces == value)
                {
                    return;
                }
                outwardForces = value;
                NotifyPropertyChanged("OutwardForces");
            }
        }

        public bool PerceptualForces
        {
            get
            {
                return perceptualForces;
            }
            set
            {
                if (perceptualForces == value)
                {
                    return;
                }
                perceptualForces = value;
                NotifyPropertyChanged("PerceptualForces");
            }
        }
    }
}
