/*
 * Drives two traction-loss actuators, one front and one rear, from the ExtraTLFrontMm and
 * ExtraTLRearMm millimetre displacements in the motion state. Premix bounds each displacement
 * against half its actuator stroke and an optional user limit. Update rate-limits each axis
 * against its previous output, kept per axis in lastPositions, and sends it to its actuator as a
 * fraction of half stroke. It also turns the two displacements into a yaw angle and a seat sway
 * value for motion compensation. TLFrontRearAxisSettings holds the dimensions, limits and speed
 * cap, and raises change notices for its derived angles whenever a dimension changes.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows.Controls;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLCommon;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear
{
    public class TLFrontRearAxis : MotionGeometryItemBase<TLFrontRearAxisSettings>, IMotionExtraAxis, ITractionLossAxis
    {
        public override bool IsPrimaryGeometry => false;

        public string VariantName { get; }

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionDualTL.png";

        public override string SettingsResume =>
            $"Front stroke {Settings.FrontActuatorStrokeMm:0}mm, Rear stroke {Settings.RearActuatorStrokeMm:0}mm, Distance {Settings.ActuatorsDistance}mm";

        /// <summary>
        /// Last emitted displacement per input axis, in mm, used as the starting point of the next
        /// rate-limited step; an axis not yet in the map starts at 0, so the first Update on a new
        /// instance ramps up from 0 instead of jumping to the requested value.
        /// </summary>
        private Dictionary<MotionAxis, double> lastPositions = new Dictionary<MotionAxis, double>();

        public TLFrontRearAxis()
        {
            ReviewManager.Register(SimHub.Plugins.Motion.Setup.Review.ReviewKey.Dimensions,
                SimHub.Plugins.Motion.Setup.Review.ReviewDefaultBehaviour.Required);
            ReviewManager.Register(
                SimHub.Plugins.Motion.Setup.Review.ReviewKey.Actuators_Stroke,
                SimHub.Plugins.Motion.Setup.Review.ReviewDefaultBehaviour.Required);
        }

        public override string Name => "Traction loss (Front + Rear)";

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.FrontTractionLoss;
            yield return ActuatorRole.RearTractionLoss;
        }

        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true,
            bool includeDirects = true)
        {
            yield return MotionAxis.ExtraTLFrontMm;
            yield return MotionAxis.ExtraTLRearMm;
        }

        /// <summary>
        /// Bounds are symmetric half strokes: with the default 150 mm stroke each axis reports 75
        /// mm, and any other axis gets null.
        /// </summary>
        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            if (motionAxis == MotionAxis.ExtraTLFrontMm)
            {
                return Settings.FrontActuatorStrokeMm / 2;
            }

            if (motionAxis == MotionAxis.ExtraTLRearMm)
            {
                return Settings.RearActuatorStrokeMm / 2;
            }

            return null;
        }

        public override GeometryResult Update(ITimeData timeData, IMotionState state, TLFrontRearAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            // ---- Isolated axis result (left/right unaffected) ----
            GeometryResult min = new GeometryResult();

            // Both axes use the same clamped frame time, and each is limited independently against
            // its own entry in lastPositions.
            var frontTruncated =
                TruncateDisplacementsSpeed(MotionAxis.ExtraTLFrontMm, currentSettings, state.ExtraTLFrontMm,
                    timeData.ClampedDtSeconds);

            var rearTruncated =
                TruncateDisplacementsSpeed(MotionAxis.ExtraTLRearMm, currentSettings, state.ExtraTLRearMm,
                    timeData.ClampedDtSeconds);

            // The last argument is the position as a fraction of half stroke, so plus or minus
            // half stroke maps to plus or minus 1: with a 150 mm stroke, a truncated 37.5 mm gives
            // 0.5.
            min.SetAxisPosition(ActuatorRole.FrontTractionLoss, currentSettings.FrontActuatorStrokeMm,
                ActuatorMovementUnit.Mm,frontTruncated/(currentSettings.FrontActuatorStrokeMm/2));
            min.SetAxisPosition(ActuatorRole.RearTractionLoss, currentSettings.RearActuatorStrokeMm,
                ActuatorMovementUnit.Mm,rearTruncated/(currentSettings.RearActuatorStrokeMm/2));


            var angle = 0.0;
            var angle2 = 0.0;
            // For a non-zero displacement x and actuator spacing d, 90 minus atan(d/|x|) in
            // degrees, signed by x, equals atan(x/d): with d = 900 and x = 75 mm this is about
            // 4.76 degrees; a zero displacement leaves the angle at 0.
            if (frontTruncated != 0)
            {
                angle = (90 - RadiansToDegrees(
                    Math.Atan(currentSettings.ActuatorsDistance / Math.Abs(frontTruncated)))) * Math.Sign(frontTruncated);
            }

            if (rearTruncated != 0)
            {
                // The rear angle uses the same formula with its sign flipped, so front and rear
                // moving the same way cancel in the sum and moving opposite ways add: front +75
                // and rear -75 at d = 900 give about 9.53 degrees.
                angle2 = ((90 - RadiansToDegrees(
                               Math.Atan(currentSettings.ActuatorsDistance / Math.Abs(rearTruncated)))) * Math.Sign(rearTruncated)) *
                         -1;
            }

            // Only the Heave component of the returned tuple is used, and it is written to
            // MotionCompensationTLSway; the summed angle goes to MotionCompensationTLYaw.
            var seatSway = CalculateSeatMotion(frontTruncated,
                currentSettings.ActuatorsDistance, currentSettings.FrontActuatorDistanceFromDriver, angle + angle2);
            min.MotionCompensationHasTLYaw = true;
            min.MotionCompensationTLYaw = angle + angle2;
            min.MotionCompensationTLSway = seatSway.Heave;

            
            return min;
        }

        /// <summary>
        /// Places the front actuator at (0, front displacement) and the seat point at
        /// (-seatMeasurementOffsetMm, 0), rotates the seat point about the Z axis by angle degrees
        /// (the roll argument of CreateFromYawPitchRoll), shifts it by the front displacement, and
        /// returns minus its Y as Heave and its X as Sway. At angle 0 the rotation is identity, so
        /// front 10 mm with offset 500 gives Heave -10 and Sway -500.
        /// </summary>
        public static (double Heave, double Sway) CalculateSeatMotion(double frontActuatorPositionMm,
            double actuatorSpacingMm,
            double seatMeasurementOffsetMm, double angle)
        {
            Vector3 F = new Vector3(0, (float)frontActuatorPositionMm, 0);
            Vector3 A = new Vector3(0f, 0f, 0f) - F;
            Vector3 R = new Vector3((float)(-actuatorSpacingMm), 0f, 0f) - F;
            Vector3 pSeat = new Vector3((float)(-seatMeasurementOffsetMm), 0, 0f);

            float rad = (float)GeometryUtilities.DegreeToRadian(angle);
            Matrix4x4 matrix = Matrix4x4.CreateFromQuaternion(
                Quaternion.CreateFromYawPitchRoll(0, 0, rad));
            Vector3 um = Vector3.Transform(pSeat, matrix);

            Vector3 pRotated = um + F;

            return (Heave: -pRotated.Y, Sway: pRotated.X);
        }

        private static double RadiansToDegrees(double radians)
        {
            return radians * (180.0 / Math.PI);
        }

        private double TruncateDisplacementsSpeed(
            MotionAxis axis,
            TLFrontRearAxisSettings currentSettings,
            double position, double timeDeltaSeconds,
            Action onLimitHit = null)
        {
            // The frame time is clamped to 2 to 10 ms, so even a long stall allows only one 10 ms
            // step: at the default 500 mm/s a step is between 1 and 5 mm.
            timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.010);

            // mm per dt
            var maxSpeed = currentSettings.ActuatorsSpikeMMPerSecond * timeDeltaSeconds;

            double truncatedPosition = 0;
            
            try
            {
                double currentPosition = position;
                double currentLastPosition = lastPositions.GetValueOrDefault(axis, 0);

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
                // Stored in finally so the next call starts from the value this call produced.
                lastPositions[axis] = truncatedPosition;
            }

            return truncatedPosition;
        }

        /// <summary>
        /// Degree and radian helpers: 180 degrees converts to pi and back.
        /// </summary>
        public static double ConvertToRadians(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        public static double ConvertToDegrees(double angle)
        {
            return angle / (Math.PI / 180);
        }

        /// <summary>
        /// Reads the live Settings rather than a passed-in snapshot. With BoundsEasing on, each
        /// axis gets its half stroke as a default bound; with it off the default bound is null and
        /// only an enabled user limit applies.
        /// </summary>
        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            state = LimitFront(Settings, state,
                Settings.BoundsEasing
                    ? GetMotionAxisMaxValue(MotionAxis.ExtraTLFrontMm)
                    : null);

            state = LimitRear(Settings, state,
                Settings.BoundsEasing
                    ? GetMotionAxisMaxValue(MotionAxis.ExtraTLRearMm)
                    : null);

            return state;
        }

        public override Control SettingsControl => new TLFrontRearAxisSettingsEditor { Axis = this };

        public override void ResetSetupWarnings()
        {
        }

        /// <summary>
        /// Builds a new MotionState from the input and rewrites only ExtraTLFrontMm. With the limit
        /// enabled, ScaleShort gets the smaller of the default bound and the user limit (75 mm half
        /// stroke and a 50 mm limit give 50; a null default gives just the limit); with the limit
        /// off and no default bound the value passes through unchanged.
        /// </summary>
        private static IMotionState LimitFront(TLFrontRearAxisSettings settings, IMotionState state,
            double? defaultBound)
        {
            var result = new MotionState(state);
            if (settings.FrontLimit.Enabled)
            {
                result.ExtraTLFrontMm =
                    AxisLimitingHelper.ScaleShort(
                        Math.Min(defaultBound ?? double.MaxValue, settings.FrontLimit.Limit),
                        result.ExtraTLFrontMm);
            }
            else if (defaultBound is not null)
            {
                result.ExtraTLFrontMm =
                    AxisLimitingHelper.ScaleShort((double)defaultBound, result.ExtraTLFrontMm);
            }

            return result;
        }

        /// <summary>
        /// Same rule as LimitFront, applied to ExtraTLRearMm with RearLimit.
        /// </summary>
        private static IMotionState LimitRear(TLFrontRearAxisSettings settings, IMotionState state,
            double? defaultBound)
        {
            var result = new MotionState(state);
            if (settings.RearLimit.Enabled)
            {
                result.ExtraTLRearMm =
                    AxisLimitingHelper.ScaleShort(
                        Math.Min(defaultBound ?? double.MaxValue, settings.RearLimit.Limit),
                        result.ExtraTLRearMm);
            }
            else if (defaultBound is not null)
            {
                result.ExtraTLRearMm =
                    AxisLimitingHelper.ScaleShort((double)defaultBound, result.ExtraTLRearMm);
            }

            return result;
        }

        public override void ResetStatesBeforeStarting()
        {
        }
    }

    public class TLFrontRearAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        public TLFrontRearAxisSettings()
        {
            // Any limit change re-applies the settings on the owning geometry, when one is
            // attached.
            AxisLimitingChanged += (_, _) => Geometry?.ApplySettings();
            // Both limits start at 50 mm, below the 75 mm half of the default 150 mm stroke.
            FrontLimit = new AxisLimit(this){Limit=50};
            RearLimit = new AxisLimit(this){Limit=50};
        }

        public AxisLimit FrontLimit { get; }
        public AxisLimit RearLimit { get; }

        public event EventHandler AxisLimitingChanged;

        public void InvokeAxisLimitingChanged()
        {
            AxisLimitingChanged?.Invoke(this, new());
        }

        [JsonIgnore]
        public double MaximumAngle => HalfAngle * 2;

        [JsonIgnore]
        public double HalfAngle =>
            90 - RadiansToDegrees(Math.Atan(ActuatorsDistance / (FrontActuatorStrokeMm / 2)))+90 - RadiansToDegrees(Math.Atan(ActuatorsDistance / (RearActuatorStrokeMm / 2)));

        private double _ActuatorsDistance = 900;

        public double ActuatorsDistance
        {
            get => _ActuatorsDistance;
            set
            {
                if (_ActuatorsDistance == value) return;
                _ActuatorsDistance = value;

                // HalfAngle and MaximumAngle are computed from this value and have no setters, so
                // their change notices are raised here.
                OnPropertyChanged(nameof(HalfAngle));
                OnPropertyChanged(nameof(MaximumAngle));
                OnPropertyChanged();
            }
        }

        private double _frontActuatorStrokeMm = 150;

        public double FrontActuatorStrokeMm
        {
            get => _frontActuatorStrokeMm;
            set
            {
                if (_frontActuatorStrokeMm == value) return;
                _frontActuatorStrokeMm = value;
                // Same derived-angle notices as ActuatorsDistance, since both angles use the front
                // stroke.
                OnPropertyChanged(nameof(HalfAngle));
                OnPropertyChanged(nameof(MaximumAngle));
                OnPropertyChanged();
            }
        }

        private double _rearActuatorStrokeMm = 150;

        public double RearActuatorStrokeMm
        {
            get => _rearActuatorStrokeMm;
            set
            {
                if (_rearActuatorStrokeMm == value) return;
                _rearActuatorStrokeMm = value;
                OnPropertyChanged(nameof(HalfAngle));
                OnPropertyChanged(nameof(MaximumAngle));
                OnPropertyChanged();
            }
        }

        private double _frontActuatorDistanceFromDriver = 500.0;

        /// <summary>
        /// Distance from the front actuator to the Driver's location in his seat, For example, from actuators axis to Drivers hip hinge point. (Vertical distance between axis & pivot.)
        /// </summary>
        public double FrontActuatorDistanceFromDriver
        {
            get => _frontActuatorDistanceFromDriver;
            set
            {
                if (_frontActuatorDistanceFromDriver == value) return;
                _frontActuatorDistanceFromDriver = value;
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

        private double _spikemmPerSecond = 500;

        /// <summary>
        /// Speed cap in mm per second used by TruncateDisplacementsSpeed; changing it also
        /// refreshes TypicalTimeLeftToRight.
        /// </summary>
        public double ActuatorsSpikeMMPerSecond
        {
            get => _spikemmPerSecond;
            set
            {
                if (_spikemmPerSecond == value) return;
                _spikemmPerSecond = value;
                OnPropertyChanged(nameof(TypicalTimeLeftToRight));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string TypicalTimeLeftToRight =>
            "On a platform allowing +/- 75mm of TL, this will take  " +
            (75 / ActuatorsSpikeMMPerSecond).ToString("0.0") +
            "s to complete the travel from the full left to the full right position.";
    }
}
