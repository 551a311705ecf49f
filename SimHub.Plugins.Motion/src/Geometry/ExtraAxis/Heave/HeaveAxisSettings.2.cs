/*
 * Holds the heave axis settings with defaults of a 150 mm stroke, a 500 mm/s speed cap, up and
 * down limits of 70, easing on, and heave rotating with the platform. Each setter ignores
 * unchanged values and also notifies its derived read-only property. A change in the limits asks
 * the owning geometry to reapply its settings.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Geometry.Common;
using System;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Heave
{
    public class HeaveAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        public HeaveAxisSettings()
        {
            // The null-conditional means limit changes made before a geometry is attached do
            // nothing.
            AxisLimitingChanged += (_, __) => Geometry?.ApplySettings();
            DownHeaveLimit = new AxisLimit(this) { Limit = 70 };
            UpHeaveLimit = new AxisLimit(this) { Limit = 70 };
        }

        public AxisLimit UpHeaveLimit { get; }
        public AxisLimit DownHeaveLimit { get; }
        public event EventHandler? AxisLimitingChanged;
        public void InvokeAxisLimitingChanged() => AxisLimitingChanged?.Invoke(this, new EventArgs());

        private double _actuatorStroke = 150;
        private double _actuatorsSpikeFilterMmPerSecond = 500;
        private bool _boundsEasing = true;
        private bool _heaveIsRotatingWithPlatform = true;

        public double ActuatorStroke
        {
            get { return _actuatorStroke; }
            set
            {
                // Skipping equal values avoids notifications that change nothing.
                if (_actuatorStroke == value)
                    return;

                _actuatorStroke = value;
                // ActuatorStrokeHalf has no setter, so its change is announced here whenever the
                // stroke changes.
                OnPropertyUpdate(nameof(ActuatorStrokeHalf));
                OnPropertyUpdate(nameof(ActuatorStroke));
            }
        }

        /// <summary>
        /// Derived values are excluded from JSON; only the stroke itself is stored.
        /// </summary>
        [property: JsonIgnore]
        public double ActuatorStrokeHalf => ActuatorStroke / 2.0;

        public double ActuatorsSpikeFilterMmPerSecond
        {
            get { return _actuatorsSpikeFilterMmPerSecond; }
            set
            {
                if (_actuatorsSpikeFilterMmPerSecond == value)
                    return;

                _actuatorsSpikeFilterMmPerSecond = value;
                OnPropertyUpdate(nameof(TypicalTimeRearFront));
                OnPropertyUpdate(nameof(ActuatorsSpikeFilterMmPerSecond));
            }
        }

        public bool BoundsEasing
        {
            get { return _boundsEasing; }
            set
            {
                if (_boundsEasing == value)
                    return;

                _boundsEasing = value;
                OnPropertyUpdate(nameof(BoundsEasing));
            }
        }

        public bool HeaveIsRotatingWithPlatform
        {
            get { return _heaveIsRotatingWithPlatform; }
            set
            {
                if (_heaveIsRotatingWithPlatform == value)
                    return;

                _heaveIsRotatingWithPlatform = value;
                OnPropertyUpdate(nameof(HeaveIsRotatingWithPlatform));
            }
        }

        /// <summary>
        /// Uses a fixed 150 mm travel rather than ActuatorStroke: at the default 500 mm/s, 150 /
        /// 500 gives "0.3s".
        /// </summary>
        [property: JsonIgnore]
        public string TypicalTimeRearFront => "On a platform using 150mm heave actuators, this means it will take " 
                                                    + (150.0 / ActuatorsSpikeFilterMmPerSecond).ToString("0.0")
                                                    + "s to complete the travel from the full down to the full up position.";
    }
}
