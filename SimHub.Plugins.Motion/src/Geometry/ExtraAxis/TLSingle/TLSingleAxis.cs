/*
 * Drives a single traction-loss actuator from the ExtraTLDegrees angle in the motion state. Premix
 * bounds the angle against half of the platform's maximum angle and an optional user limit. Update
 * rate-limits it against the previous output held in lastPosition, sends it to the actuator as a
 * fraction of half that maximum, and reports the negated angle with the pivot distance for yaw
 * compensation. TLSingleAxisSettings derives the maximum angle from the actuator stroke and its
 * distance to the pivot, and raises change notices for the derived values when either changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLCommon;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle
{
    public class TLSingleAxis : MotionGeometryItemBase<TLSingleAxisSettings>, IMotionExtraAxis, ITractionLossAxis
    {
        public override bool IsPrimaryGeometry => false;

        /// <summary>
        /// Previous output angle in degrees; it starts at 0, so the first Update ramps up from 0.
        /// </summary>
        private double lastPosition = 0;

        public string VariantName { get; }

        public TLSingleAxis()
        {
            ReviewManager.Register(SimHub.Plugins.Motion.Setup.Review.ReviewKey.Dimensions,
                SimHub.Plugins.Motion.Setup.Review.ReviewDefaultBehaviour.Required);
            ReviewManager.Register(
                SimHub.Plugins.Motion.Setup.Review.ReviewKey.Actuators_Stroke,
                SimHub.Plugins.Motion.Setup.Review.ReviewDefaultBehaviour.Required);
        }

        public override string SettingsResume =>
            string.Format("Stroke {0:0}mm, Distance from pivot {1}mm", Settings.ActuatorStrokeMm,
                Settings.ActuatorToPivotDistanceMm);

        public override string Name => "Traction loss (Rear)";

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.SingleTractionLoss;
        }

        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true,
            bool includeDirects = true)
        {
            yield return MotionAxis.ExtraTLDegrees;
        }

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            // Half of MaximumAngle: the default 150 mm stroke at 500 mm from the pivot gives about
            // 16.70 degrees, so 8.35.
            if (motionAxis == MotionAxis.ExtraTLDegrees)
            {
                return Settings.MaximumAngle / 2;
            }

            return null;
        }

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSingleTL.png";

        public override GeometryResult Update(ITimeData timeData, IMotionState state, TLSingleAxisSettings currentSettings,
            IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            // ---- Isolated axis result (left/right unaffected) ----
            GeometryResult min = new GeometryResult();

            var truncated = TruncateDisplacementsSpeed(currentSettings, state.ExtraTLDegrees, timeData.ClampedDtSeconds);
            
            // Fraction of half the maximum angle, so 8.35 degrees maps to 1 and about -4.17 to
            // -0.5.
            min.SetAxisPosition(ActuatorRole.SingleTractionLoss, currentSettings.MaximumAngle, ActuatorMovementUnit.Degrees, truncated/(currentSettings.MaximumAngle/2));
            
            min.MotionCompensationHasTLYaw = true;
            // Yaw compensation takes the opposite sign of the actuator angle, together with the
            // driver's distance from the pivot.
            min.MotionCompensationTLYaw = -truncated;
            min.MotionCompensationYawDistanceToPivot = currentSettings.PivotDistanceFromDriver;
            
            return min;
        }

        private double TruncateDisplacementsSpeed(TLSingleAxisSettings currentSettings, double position,
            double timeDeltaSeconds, Action onLimitHit = null)
        {
            // Same 2 to 10 ms clamp as the front and rear axis; at the default 50 degrees per
            // second a frame moves at most 0.1 to 0.5 degrees: last 1.0, requested 3.0, 4 ms frame
            // gives 1.2.
            timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.010);

            // degrees per dt
            var maxSpeed = currentSettings.ActuatorsSpikeFilterDegreesPerSecond * timeDeltaSeconds;

            double truncatedPosition = 0;
            
            try
            {
                double currentPosition = position;
                double currentLastPosition = lastPosition;

                double error = currentPosition - currentLastPosition;

                // limit step
                if (Math.Abs(error) > maxSpeed)
                {
                    truncatedPosition = currentLastPosition + Math.Sign(error) * maxSpeed;
                    onLimitHit?.Invoke();
                }
                else
                {
                    truncatedPosition = currentPosition;
                }
            }
            finally
            {
                // Written in finally so the next call starts from the angle this call produced.
                lastPosition = truncatedPosition;
            }

            return truncatedPosition;
        }

        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            // With BoundsEasing on the default bound is half of MaximumAngle; with it off only an
            // enabled AngularLimit bounds the angle.
            state = Limit(Settings, state,
                Settings.BoundsEasing
                    ? GetMotionAxisMaxValue(MotionAxis.ExtraTLDegrees)
                    : null);

            return state;
        }

        public override System.Windows.Controls.Control SettingsControl
        {
            get => new TLSingleAxisSettingsEditor { Axis = this };
        }

        public override void ResetSetupWarnings()
        {
        }

        /// <summary>
        /// Builds a new MotionState and rewrites only ExtraTLDegrees: ScaleShort gets the smaller
        /// of the default bound and the enabled user limit, or the default bound alone when the
        /// limit is off; with neither, the value passes through unchanged.
        /// </summary>
        private static IMotionState Limit(TLSingleAxisSettings settings, IMotionState state, double? defaultBound)
        {
            var result = new MotionState(state);
            if (settings.AngularLimit.Enabled)
            {
                result.ExtraTLDegrees =
                    AxisLimitingHelper.ScaleShort(
                        Math.Min(defaultBound ?? double.MaxValue, settings.AngularLimit.Limit),
                        result.ExtraTLDegrees);
            }
            else if (defaultBound is not null)
            {
                result.ExtraTLDegrees =
                    AxisLimitingHelper.ScaleShort((double)defaultBound, result.ExtraTLDegrees);
            }

            return result;
        }

        public override void ResetStatesBeforeStarting()
        {
        }
    }

    public class TLSingleAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        public TLSingleAxisSettings()
        {
            // Limit changes re-apply the settings on the attached geometry, when there is one.
            AxisLimitingChanged += (_, _) => Geometry?.ApplySettings();
            AngularLimit = new AxisLimit(this);
        }

        public AxisLimit AngularLimit { get; }

        public event EventHandler AxisLimitingChanged;

        public void InvokeAxisLimitingChanged()
        {
            AxisLimitingChanged?.Invoke(this, new());
        }

        [JsonIgnore]
        public double MaximumAngle => 90 - RadiansToDegrees(Math.Atan(ActuatorToPivotDistanceMm / ActuatorStrokeMm));

        [JsonIgnore]
        public double HalfAngle => MaximumAngle / 2;

        private double _ActuatorToPivotDistanceMm = 500;

        public double ActuatorToPivotDistanceMm
        {
            get => _ActuatorToPivotDistanceMm;
            set
            {
                if (_ActuatorToPivotDistanceMm == value) return;
                _ActuatorToPivotDistanceMm = value;
                // HalfAngle and MaximumAngle are computed from this value, so both are announced
                // along with it.
                OnPropertyChanged(nameof(MaximumAngle));
                OnPropertyChanged(nameof(HalfAngle));
                OnPropertyChanged();
            }
        }

        private double _ActuatorStrokeMm = 150;

        public double ActuatorStrokeMm
        {
            get => _ActuatorStrokeMm;
            set
            {
                if (_ActuatorStrokeMm == value) return;
                _ActuatorStrokeMm = value;
                OnPropertyChanged(nameof(MaximumAngle));
                OnPropertyChanged(nameof(HalfAngle));
                OnPropertyChanged();
            }
        }

        private double _seatMeasurementOffsetMm = 500.0;

        /// <summary>
        /// Distance from the pivot point in Z axis (up/down)
        /// </summary>
        public double PivotDistanceFromDriver
        {
            get => _seatMeasurementOffsetMm;
            set
            {
                if (_seatMeasurementOffsetMm == value) return;
                _seatMeasurementOffsetMm = value;
                OnPropertyChanged();
            }
        }

        private static double RadiansToDegrees(double radians)
        {
            return radians * (180.0 / Math.PI);
        }

        private bool _boundsEasing = true;

        /// <summary>
        /// Gradually reduces acceleration when approaching outer bounds
        /// </summary>
        public bool BoundsEasing
        {
            get => _boundsEasing;
            set
            {
                if (_boundsEasing == value) return;
                _boundsEasing = value;
                OnPropertyChanged();
            }
        }

        private double _spikeFilter = 50;

        /// <summary>
        /// Per-second cap in degrees used by TruncateDisplacementsSpeed; changing it also refreshes
        /// TypicalTimeLeftToRight.
        /// </summary>
        public double ActuatorsSpikeFilterDegreesPerSecond
        {
            get => _spikeFilter;
            set
            {
                if (_spikeFilter == value) return;
                _spikeFilter = value;
                OnPropertyChanged(nameof(TypicalTimeLeftToRight));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string TypicalTimeLeftToRight =>
            "On a platform allowing +/- 10° of TL, this will take  " +
            (20 / ActuatorsSpikeFilterDegreesPerSecond).ToString("0.0") +
            "s to complete the travel from the full left to the full right position.";
    }
}
