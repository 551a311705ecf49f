/*
 * Settings type used by both the pitch and roll axes: total range, speed filter, bounds easing,
 * compensation side, seat-to-pivot offsets, and the positive and negative limits. Each setter
 * stores its value and notifies only when it changes. Derived read-only values are notified
 * together with the value they depend on. Raising AxisLimitingChanged makes the attached geometry,
 * if there is one, reapply its settings.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.PitchRoll
{
    using Geometry.AxisLimiting;
    using Newtonsoft.Json;
    using System;

    public class PitchRollAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        private double axisRangeDegrees = 20;
        private double actuatorsSpikeFilterDegreesPerSecond = 60;
        private bool boundsEasing = true;
        private bool isRotatingWithPlatform = true;
        /// <summary>
        /// Seat-to-pivot offsets in mm, all zero by default. PitchAxis turns them into the
        /// compensation rotation centre.
        /// </summary>
        private double seatToPivotLateralOffsetMm;
        private double seatToPivotForwardOffsetMm;
        private double seatToPivotVerticalOffsetMm;

        public PitchRollAxisSettings()
        {
            this.AxisLimitingChanged += (s, e) => this.Geometry?.ApplySettings();
            // Both limits start at 10 degrees, which is half the default 20 degree range. By
            // default, an enabled limit and the eased bound therefore agree.
            this.NegativeLimit = new AxisLimit(this)
            {
                Limit = 10
            };
            this.PositiveLimit = new AxisLimit(this)
            {
                Limit = 10
            };
        }

        public AxisLimit PositiveLimit { get; }

        public AxisLimit NegativeLimit { get; }

        public event EventHandler AxisLimitingChanged;

        public void InvokeAxisLimitingChanged()
        {
            this.AxisLimitingChanged?.Invoke(this, EventArgs.Empty);
        }

        public double AxisRangeDegrees
        {
            get => this.axisRangeDegrees;
            set
            {
                if (this.axisRangeDegrees != value)
                {
                    // Values below 0.1 are stored as 0.1, which keeps AxisRangeHalfDegrees at 0.05
                    // or more for the division in Update. The change test uses the raw value, so
                    // setting 0 while 0.1 is stored still stores 0.1 and notifies again.
                    this.axisRangeDegrees = Math.Max(0.1, value);
                    // Both the half range and the travel-time text depend on the range, so both
                    // are notified.
                    this.NotifyPropertyChanged(nameof(AxisRangeHalfDegrees));
                    this.NotifyPropertyChanged(nameof(TypicalTravelTime));
                    this.NotifyPropertyChanged(nameof(AxisRangeDegrees));
                }
            }
        }

        /// <summary>
        /// The derived half range is kept out of the saved settings.
        /// </summary>
        [JsonIgnore]
        public double AxisRangeHalfDegrees => this.AxisRangeDegrees / 2;

        public double ActuatorsSpikeFilterDegreesPerSecond
        {
            get => this.actuatorsSpikeFilterDegreesPerSecond;
            set
            {
                if (this.actuatorsSpikeFilterDegreesPerSecond != value)
                {
                    this.actuatorsSpikeFilterDegreesPerSecond = value;
                    // Only the travel-time text depends on the filter speed.
                    this.NotifyPropertyChanged(nameof(TypicalTravelTime));
                    this.NotifyPropertyChanged(nameof(ActuatorsSpikeFilterDegreesPerSecond));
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

        public bool IsRotatingWithPlatform
        {
            get => this.isRotatingWithPlatform;
            set
            {
                if (this.isRotatingWithPlatform != value)
                {
                    this.isRotatingWithPlatform = value;
                    this.NotifyPropertyChanged(nameof(IsRotatingWithPlatform));
                }
            }
        }

        public double SeatToPivotLateralOffsetMm
        {
            get => this.seatToPivotLateralOffsetMm;
            set
            {
                if (this.seatToPivotLateralOffsetMm != value)
                {
                    this.seatToPivotLateralOffsetMm = value;
                    this.NotifyPropertyChanged(nameof(SeatToPivotLateralOffsetMm));
                }
            }
        }

        public double SeatToPivotForwardOffsetMm
        {
            get => this.seatToPivotForwardOffsetMm;
            set
            {
                if (this.seatToPivotForwardOffsetMm != value)
                {
                    this.seatToPivotForwardOffsetMm = value;
                    this.NotifyPropertyChanged(nameof(SeatToPivotForwardOffsetMm));
                }
            }
        }

        public double SeatToPivotVerticalOffsetMm
        {
            get => this.seatToPivotVerticalOffsetMm;
            set
            {
                if (this.seatToPivotVerticalOffsetMm != value)
                {
                    this.seatToPivotVerticalOffsetMm = value;
                    this.NotifyPropertyChanged(nameof(SeatToPivotVerticalOffsetMm));
                }
            }
        }

        /// <summary>
        /// Range divided by filter speed: the defaults give 20 / 60 = 0.33, shown as 0.3 s.
        /// </summary>
        [JsonIgnore] public string TypicalTravelTime => $"On an axis using {this.AxisRangeDegrees:0.#} degrees total range, this means it will take {(this.AxisRangeDegrees / this.ActuatorsSpikeFilterDegreesPerSecond):0.0}s to complete the travel from one end to the other.";
    }
}
