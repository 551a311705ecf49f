/*
 * Holds the editable dimensions, strokes, limits, easing flag and rate cap for the front/rear
 * traction-loss axis. The defaults are 900 mm spacing, 150 mm strokes, a 500 mm driver offset and
 * 500 mm/s. Each setter returns early on an unchanged value; otherwise it raises change notices
 * for itself and for the computed values derived from it, which are left out of JSON.
 * InvokeAxisLimitingChanged raises AxisLimitingChanged, whose handler re-applies the geometry's
 * settings.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Setup.Review;
using System;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear
{
    public class TLFrontRearAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        public TLFrontRearAxisSettings()
        {
            // The null-conditional makes this a no-op while no geometry is attached.
            AxisLimitingChanged += (s, e) => Geometry?.ApplySettings();
            // Both limits default to 50 mm.
            FrontLimit = new AxisLimit(this) { Limit = 50 };
            RearLimit = new AxisLimit(this) { Limit = 50 };
        }

        public AxisLimit FrontLimit { get; }
        public AxisLimit RearLimit { get; }

        private double actuatorsDistance = 900;
        private double frontActuatorStrokeMm = 150;
        private double rearActuatorStrokeMm = 150;
        private double frontActuatorDistanceFromDriver = 500;
        private bool boundsEasing = true;
        private double actuatorsSpikeMMPerSecond = 500;

        public event EventHandler AxisLimitingChanged;

        public void InvokeAxisLimitingChanged()
        {
            AxisLimitingChanged?.Invoke(this, new EventArgs());
        }

        [JsonIgnore]
        public double MaximumAngle => HalfAngle * 2;
        [JsonIgnore]
        public double HalfAngle => (90 - RadiansToDegrees(Math.Atan(ActuatorsDistance / (FrontActuatorStrokeMm / 2)))) + (90 - RadiansToDegrees(Math.Atan(ActuatorsDistance / (RearActuatorStrokeMm / 2))));

        public double ActuatorsDistance
        {
            get => actuatorsDistance; set
            {
                if (actuatorsDistance == value) return;
                actuatorsDistance = value;
                // Spacing feeds HalfAngle and MaximumAngle, so those are notified too.
                this.RaisePropertiesChanged(nameof(HalfAngle), nameof(MaximumAngle), nameof(ActuatorsDistance));
            }
        }

        public double FrontActuatorStrokeMm
        {
            get => frontActuatorStrokeMm; set
            {
                if (frontActuatorStrokeMm == value) return;
                frontActuatorStrokeMm = value;
                // The stroke also feeds both computed angles.
                this.RaisePropertiesChanged(nameof(HalfAngle), nameof(MaximumAngle), nameof(FrontActuatorStrokeMm));
            }
        }

        public double RearActuatorStrokeMm
        {
            get => rearActuatorStrokeMm; set
            {
                if (rearActuatorStrokeMm == value) return;
                rearActuatorStrokeMm = value;
                this.RaisePropertiesChanged(nameof(HalfAngle), nameof(MaximumAngle), nameof(RearActuatorStrokeMm));
            }
        }

        public double FrontActuatorDistanceFromDriver
        {
            get => frontActuatorDistanceFromDriver; set
            {
                if (frontActuatorDistanceFromDriver == value) return;
                frontActuatorDistanceFromDriver = value;
                this.RaisePropertiesChanged(nameof(FrontActuatorDistanceFromDriver));
            }
        }

        static double RadiansToDegrees(double radians)
        {
            return radians * (180.0 / Math.PI);
        }

        public bool BoundsEasing { get => boundsEasing; set
            {
                if (boundsEasing == value) return;
                boundsEasing = value;
                this.RaisePropertiesChanged(nameof(BoundsEasing));
            }
        }

        public double ActuatorsSpikeMMPerSecond
        {
            get => actuatorsSpikeMMPerSecond; set
            {
                if (actuatorsSpikeMMPerSecond == value) return;
                actuatorsSpikeMMPerSecond = value;
                // The rate is the only input of TypicalTimeLeftToRight, so its text is refreshed
                // here.
                this.RaisePropertiesChanged(nameof(TypicalTimeLeftToRight), nameof(ActuatorsSpikeMMPerSecond));
            }
        }


        [JsonIgnore]
        public string TypicalTimeLeftToRight => "On a platform allowing +/- 75mm of TL, this will take  " + (75 / ActuatorsSpikeMMPerSecond).ToString("0.0") + "s to complete the travel from the full left to the full right position.";
    }
}
