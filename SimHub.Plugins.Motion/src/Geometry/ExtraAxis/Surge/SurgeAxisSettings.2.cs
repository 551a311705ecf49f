/*
 * Holds the surge axis settings: front and rear travel limits, actuator stroke, spike filter
 * speed, bounds easing, the reverse flags and whether surge rotates with the platform. Each setter
 * returns early when the value is unchanged, so no change notice is raised. Otherwise it raises a
 * change notice for itself and for any display value computed from it. A limit change reaches the
 * geometry through AxisLimitingChanged, which reapplies the settings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using GameReaderCommon;

using Newtonsoft.Json;
using SimHub.Plugins.Motion.Attributes;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge
{
    public class SurgeAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        public SurgeAxisSettings()
        {
            // Geometry may be null before the settings are attached, so the conditional call then
            // does nothing.
            AxisLimitingChanged += delegate
            {
                Geometry?.ApplySettings();
            };

            // Both limits start at 70 and receive this instance as their owner.
            RearSurgeLimit = new AxisLimit(this)
            {
                Limit = 70
            };
            FrontSurgeLimit = new AxisLimit(this) { Limit = 70 };
        }

        public AxisLimit FrontSurgeLimit { get;  }
        public AxisLimit RearSurgeLimit { get;  }

        public event EventHandler? AxisLimitingChanged;

        public void InvokeAxisLimitingChanged() => AxisLimitingChanged?.Invoke(this, new EventArgs());

        /// <summary>
        /// Backs ActuatorStroke despite its name, so the default stroke is 150.
        /// </summary>
        private double _distanceRearToFront = 150;
        public double ActuatorStroke
        {
            get => _distanceRearToFront;
            set
            {
                if (_distanceRearToFront == value)
                {
                    return;
                }

                _distanceRearToFront = value;

                // ActuatorStrokeHalf is computed from the stroke, so bound views are told to
                // refresh it as well.
                NotifyPropertyChanged(nameof(ActuatorStrokeHalf));
                NotifyPropertyChanged(nameof(ActuatorStroke));
            }
        }

        private double _spikeFilterSpeedMmPerSecond = 500;
        public double ActuatorsSpikeFilterMmPerSecond
        {
            get => _spikeFilterSpeedMmPerSecond;
            set
            {
                if (_spikeFilterSpeedMmPerSecond == value)
                {
                    return;
                }

                _spikeFilterSpeedMmPerSecond = value;

                // TypicalTimeRearFront divides by this speed, so its text changes whenever the
                // speed does.
                NotifyPropertyChanged(nameof(TypicalTimeRearFront));
                NotifyPropertyChanged(nameof(ActuatorsSpikeFilterMmPerSecond));
            }
        }

        private bool _boundsEasing = true;
        public bool BoundsEasing
        {
            get => _boundsEasing;
            set
            {
                if (_boundsEasing == value)
                {
                    return;
                }

                _boundsEasing = value;

                NotifyPropertyChanged(nameof(BoundsEasing));
            }
        }

        /// <summary>
        /// Shares its backing field with no other property, and defaults to true.
        /// </summary>
        [Obsolete("Use per effects settings instead instead")]
        public bool Reverse
        {
            get => _reverseSurgeOnBraking;
            set
            {
                if (_reverseSurgeOnBraking == value)
                {
                    return;
                }

                _reverseSurgeOnBraking = value;

                NotifyPropertyChanged(nameof(Reverse));
            }
        }
        private bool _reverseSurgeOnBraking = true;

        /// <summary>
        /// When loading JSON that lacks this property, it is set to the declared default of false.
        /// When saving, false is omitted. Newly constructed settings still start at true.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public bool ReverseMigrated
        {
            get => _reverseMigrated;
            set
            {
                if (_reverseMigrated == value)
                {
                    return;
                }

                _reverseMigrated = value;

                NotifyPropertyChanged(nameof(ReverseMigrated));
            }
        }
        private bool _reverseMigrated = true;

        private bool _surgeRotatePlatform = true;
        public bool SurgeIsRotatingWithPlatform
        {
            get => _surgeRotatePlatform;
            set
            {
                if (_surgeRotatePlatform == value)
                {
                    return;
                }

                _surgeRotatePlatform = value;

                NotifyPropertyChanged(nameof(SurgeIsRotatingWithPlatform));
            }
        }

        /// <summary>
        /// Not saved, because it is rebuilt from the speed. With the default 500 mm/s, 150 / 500
        /// gives 0.3, so the text reads "0.3s".
        /// </summary>
        [JsonIgnore]
        public string TypicalTimeRearFront => $"On a platform using 150mm surge actuators, this means it will take {(150 / ActuatorsSpikeFilterMmPerSecond).ToString("0.0")}s to complete the travel from the full backward to the full front position.";

        /// <summary>
        /// Not saved, because it is derived. A 150 mm stroke gives 75.
        /// </summary>
        [JsonIgnore]
        public double ActuatorStrokeHalf => ActuatorStroke / 2.0f;
    }
}
