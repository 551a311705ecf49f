/*
 * Holds the heave settings that HeaveAxis reads: stroke, speed filter, bounds easing, compensation
 * side, and the up and down limits. Each setter stores its value and notifies only when the value
 * changes. Raising AxisLimitingChanged makes the attached geometry, if there is one, reapply its
 * settings.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Heave
{
    using System;
    using Geometry.AxisLimiting;
    using Newtonsoft.Json;

    public class HeaveAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        #region Stroke calculations
        private double actuatorStroke = 150;
        private double actuatorsSpikeFilterMmPerSecond = 500;
        private bool boundsEasing = true;
        private bool heaveIsRotatingWithPlatform = true;
        #endregion

        public HeaveAxisSettings()
        {
            // Every raise of AxisLimitingChanged reapplies the settings. With no Geometry
            // attached, the null check turns it into a no-op.
            this.AxisLimitingChanged += (s, e) => this.Geometry?.ApplySettings();
            // Both limits start at 70 mm, below the 75 mm half of the default 150 mm stroke. So
            // when a limit is enabled, it is the tighter bound by default.
            this.DownHeaveLimit = new AxisLimit(this)
            {
                Limit = 70
            };
            this.UpHeaveLimit = new AxisLimit(this)
            {
                Limit = 70
            };
        }

        public AxisLimit UpHeaveLimit { get; }

        public AxisLimit DownHeaveLimit { get; }

        public event EventHandler AxisLimitingChanged;

        public void InvokeAxisLimitingChanged()
        {
            this.AxisLimitingChanged?.Invoke(this, new EventArgs());
        }

        public double ActuatorStroke
        {
            get => this.actuatorStroke;
            set
            {
                if (this.actuatorStroke != value)
                {
                    this.actuatorStroke = value;
                    // The derived half stroke has no setter of its own, so it is announced here
                    // along with the stroke.
                    this.NotifyPropertyChanged(nameof(this.ActuatorStrokeHalf));
                    this.NotifyPropertyChanged(nameof(this.ActuatorStroke));
                }
            }
        }

        /// <summary>
        /// Derived values are kept out of the saved settings; they are rebuilt from the stroke and
        /// the filter speed.
        /// </summary>
        [JsonIgnore]
        public double ActuatorStrokeHalf => this.ActuatorStroke / 2;

        public double ActuatorsSpikeFilterMmPerSecond
        {
            get => this.actuatorsSpikeFilterMmPerSecond;
            set
            {
                if (this.actuatorsSpikeFilterMmPerSecond != value)
                {
                    this.actuatorsSpikeFilterMmPerSecond = value;
                    this.NotifyPropertyChanged(nameof(this.TypicalTimeRearFront));
                    this.NotifyPropertyChanged(nameof(this.ActuatorsSpikeFilterMmPerSecond));
                }
            }
        }

        public bool BoundsEasing
        {
            get => this.boundsEasing;
            set
            {
                if (this.boundsEasing != value)
                {
                    this.boundsEasing = value;
                    this.NotifyPropertyChanged(nameof(BoundsEasing));
                }
            }
        }

        public bool HeaveIsRotatingWithPlatform
        {
            get => this.heaveIsRotatingWithPlatform;
            set
            {
                if (this.heaveIsRotatingWithPlatform != value)
                {
                    this.heaveIsRotatingWithPlatform = value;
                    this.NotifyPropertyChanged(nameof(this.HeaveIsRotatingWithPlatform));
                }
            }
        }

        /// <summary>
        /// Uses a fixed 150 mm travel, not ActuatorStroke. At the default 500 mm/s it reads 0.3 s.
        /// </summary>
        [JsonIgnore]
        public string TypicalTimeRearFront => $"On a platform using 150mm heave actuators, this means it will take " + $"{ (150 / this.ActuatorsSpikeFilterMmPerSecond):0.0}" + "s to complete the travel from the full down to the full up position.";
    }
}
