/*
 * Holds heave effect settings: the range, smoothing, acceleration and compression options from its
 * base, a washout settings object, and a direction flag that can be shown with two fixed labels.
 * The flag's setter raises a change notification only when the value really differs.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class HeaveEffectSetting : SimpleRangeEffectSettingsSmoothingAccelerationAutoRange, IReversibleDirectionEffect, IWashoutEffectSettings, IMotionEffectSettings
    {
        /// <summary>
        /// Defaults to false, the direction described by NormalDirectionLabel.
        /// </summary>
        private bool reverseDirection = false;

        public bool ReverseDirection
        {
            get
            {
                return reverseDirection;
            }
            set
            {
                // Returning early on an equal value keeps NotifyPropertyChanged from firing when
                // nothing changes.
                if (reverseDirection == value)
                {
                    return;
                }
                reverseDirection = value;
                NotifyPropertyChanged("ReverseDirection");
            }
        }

        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();

        /// <summary>
        /// JsonIgnore keeps both label strings out of serialized settings; they are getter-only and
        /// fixed for each instance.
        /// </summary>
        [JsonIgnore]
        public string NormalDirectionLabel { get; } = "Up acceleration goes up (recommended)";

        [JsonIgnore]
        public string ReverseDirectionLabel { get; } = "Down acceleration goes up";
    }
}
