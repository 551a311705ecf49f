namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Sway
{
    using Models;
    using Geometry.AxisLimiting;
    using Newtonsoft.Json;
    using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
    using System;

    /// <summary>
    /// Represents settings and properties for a sway (lateral movement) axis, including calculated actuator movement values and limits.
    /// </summary>
    /// <remarks>This class provides configuration options for sway axis motion, such as actuator stroke, spike filtering, and movement
    /// constraints. It also exposes convenience properties for computational and display purposes, and supports event-driven updates when axis
    /// limiting settings change.</remarks>
    public class SwayAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        /// <summary>
        /// Every limit change reapplies the owning geometry's settings. Geometry may be null, and
        /// then the change has no effect here.
        /// </summary>
        public SwayAxisSettings()
        {
            this.AxisLimitingChanged += (s, e) =>
            {
                Geometry?.ApplySettings();
            };

            // The sway limit starts at 70 and is given this settings object as its owner.
            SwayLimit = new AxisLimit(this)
            {
                Limit = 70,
            };
        }

        public AxisLimit SwayLimit { get; }


        public event EventHandler AxisLimitingChanged;

        public void InvokeAxisLimitingChanged() => AxisLimitingChanged?.Invoke(this, new EventArgs());

        private double actuatorStroke = 150;
        public double ActuatorStroke
        {
            get => actuatorStroke;
            set
            {
                // Equal values return early, so no change notification is raised.
                if (actuatorStroke == value)
                    return;

                actuatorStroke = value;
                // ActuatorStrokeHalf is derived from the stroke and has no setter, so it is
                // notified here. A 150 mm stroke gives 75.
                OnPropertyChanged(nameof(ActuatorStrokeHalf));
                OnPropertyChanged(nameof(ActuatorStroke));
            }
        }

        [JsonIgnore]
        public double ActuatorStrokeHalf => this.ActuatorStroke / 2;

        private double actuatorsSpikeFilterMmPerSecond = 500;

        /// <summary>
        /// Gets or sets the maximum allowed speed, in millimeters per second, for actuator moves before spike
        /// filtering is applied.
        /// </summary>
        public double ActuatorsSpikeFilterMmPerSecond
        {
            get => actuatorsSpikeFilterMmPerSecond;
            set
            {
                if (actuatorsSpikeFilterMmPerSecond == value)
                    return;

                actuatorsSpikeFilterMmPerSecond = value;
                // The typical-time text reads this speed, so it is notified together with it.
                OnPropertyChanged(nameof(TypicalTimeRearFront));
                OnPropertyChanged(nameof(ActuatorsSpikeFilterMmPerSecond));
            }
        }


        private bool boundsEasing = true;

        /// <summary>
        /// Gets or sets a value indicating whether axis movement is smoothed using easing at the bounds.
        /// </summary>
        public bool BoundsEasing
        {
            get => boundsEasing;
            set
            {
                if (boundsEasing == value)
                    return;
                boundsEasing = value;
                OnPropertyChanged(nameof(BoundsEasing));
            }
        }

        private bool isRotatingWithPlatform = true;

        public bool IsRotatingWithPlatform
        {
            get => isRotatingWithPlatform;
            set
            {
                if (isRotatingWithPlatform == value)
                    return;
                isRotatingWithPlatform = value;
                OnPropertyChanged(nameof(IsRotatingWithPlatform));
            }
        }

        /// <summary>
        /// Gets a string describing the expected time for the platform to travel from its full left to full right
        /// position, based on the current actuator speed and stroke settings.
        /// </summary>
        [JsonIgnore]
        public string TypicalTimeRearFront
        {
            get
            {
                // Uses a fixed 150 mm travel, not ActuatorStroke, so at 500 mm/s this reads 0.3s.
                // A speed of 0 gives an infinite quotient rather than an exception, since this is
                // double division.
                return $"On a platform using 150mm sway actuators, this means it will take {(150 / ActuatorsSpikeFilterMmPerSecond).ToString("0.0")}s to complete the travel from the full left to the full right position.";
            }
        }

    }
}
