/*
 * Drives two traction-loss actuators, front and rear, from the ExtraTLFrontMm and ExtraTLRearMm
 * motion-state values. Premix first bounds each value by its enabled limit, by half the actuator
 * stroke, or by both. Update then caps how far each position may move per tick and reports each
 * one as a fraction of half its stroke. It also turns the two offsets and the actuator spacing
 * into a yaw angle, which CalculateSeatMotion combines with the front position to give the sway
 * sent for motion compensation. The rate cap keeps the previous output per axis between calls, so
 * each Update result depends on the one before it.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLCommon;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Windows.Controls;
using TaltaZa.Extensions;
using WelraLix;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear
{
    public class TLFrontRearAxis : MotionGeometryItemBase<TLFrontRearAxisSettings>, IMotionExtraAxis, ITractionLossAxis
    {
        public override bool IsPrimaryGeometry => false;
        public string VariantName => null;
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionDualTL.png";
        public override string SettingsResume => $"Front stroke {Settings.FrontActuatorStrokeMm:0}mm, Rear stroke {Settings.RearActuatorStrokeMm:0}mm, Distance {Settings.ActuatorsDistance}mm";

        /// <summary>
        /// Last output position per input axis, read and overwritten by TruncateDisplacementsSpeed;
        /// an axis with no entry counts as 0, so the first frame can move at most one tick's
        /// allowed step away from centre.
        /// </summary>
        private Dictionary<MotionAxis, double> lastPositions = new Dictionary<MotionAxis, double>();

        public TLFrontRearAxis()
        {
            // Marks the dimension and actuator-stroke review steps as required for this geometry.
            ReviewManager.Register(ReviewKey.Dimensions, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Actuators_Stroke, ReviewDefaultBehaviour.Required);
        }
        public override string Name => "Traction loss (Front + Rear)";
        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.FrontTractionLoss;
            yield return ActuatorRole.RearTractionLoss;
        }
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.ExtraTLFrontMm;
            yield return MotionAxis.ExtraTLRearMm;
        }
        /// <summary>
        /// Positions are centred, so the limit is half the stroke: 150 mm of stroke allows ±75 mm.
        /// Any other axis returns null.
        /// </summary>
        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis) => motionAxis switch
        {
            MotionAxis.ExtraTLFrontMm => Settings.FrontActuatorStrokeMm / 2,
            MotionAxis.ExtraTLRearMm => Settings.RearActuatorStrokeMm / 2,
            _ => null,
        };
        public override GeometryResult Update(ITimeData timeData, IMotionState state, TLFrontRearAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var gR = new GeometryResult();

            // Both axes are rate-limited before they are scaled; the tick duration is clamped
            // again inside, to between 2 and 10 ms.
            double frontPosition = TruncateDisplacementsSpeed(MotionAxis.ExtraTLFrontMm, currentSettings, state.ExtraTLFrontMm, timeData.ClampedDtSeconds);
            double rearPosition = TruncateDisplacementsSpeed(MotionAxis.ExtraTLRearMm, currentSettings, state.ExtraTLRearMm, timeData.ClampedDtSeconds);

            // The normalised value is position over half stroke: 37.5 mm on a 150 mm stroke gives
            // 0.5, and ±75 mm gives ±1.
            gR.SetAxisPosition(ActuatorRole.FrontTractionLoss, currentSettings.FrontActuatorStrokeMm, ActuatorMovementUnit.Mm, frontPosition / (currentSettings.FrontActuatorStrokeMm / 2));
            gR.SetAxisPosition(ActuatorRole.RearTractionLoss, currentSettings.RearActuatorStrokeMm, ActuatorMovementUnit.Mm, rearPosition / (currentSettings.RearActuatorStrokeMm / 2));

            var frontAngle = 0d;
            var rearAngle = 0d;

            // At position 0 the angle stays 0, which also keeps the division by the absolute
            // position below from running on zero.
            if (frontPosition != 0)
            {
                // 90° minus atan(distance/|position|) equals atan(|position|/distance), the tilt
                // of a bar ActuatorsDistance long when one end moves sideways. The sign follows
                // the displacement; 75 mm over 900 mm gives about 4.76°.
                frontAngle = (90 - RadiansToDegrees(Math.Atan(currentSettings.ActuatorsDistance / Math.Abs(frontPosition)))) * Math.Sign(frontPosition);
            }

            if (rearPosition != 0)
            {
                // The rear angle is negated, so opposite front and rear displacements add up to a
                // larger yaw, while equal displacements in the same direction cancel to 0.
                rearAngle = (90 - RadiansToDegrees(Math.Atan(currentSettings.ActuatorsDistance / Math.Abs(rearPosition)))) * Math.Sign(rearPosition) * -1;
            }

            double angle = frontAngle + rearAngle;
            var (mcSway, mcHeave) = CalculateSeatMotion(frontPosition, currentSettings.ActuatorsDistance, currentSettings.FrontActuatorDistanceFromDriver, angle);

            gR.MotionCompensationHasTLYaw = true;
            gR.MotionCompensationTLYaw = angle;
            gR.MotionCompensationTLSway = mcSway;

            return gR;
        }

        /// <summary>
        /// Rotates the seat offset about Z by the combined angle and shifts it by the front
        /// position. That gives sway = front − offset·sin(angle) and heave = −offset·cos(angle);
        /// with angle 0, front 75 and offset 500, it returns (75, −500).
        /// </summary>
        public static (double mcSway, double mcHeave) CalculateSeatMotion(double frontActuatorPositionMm, double actuatorSpacingMm, double seatMeasurementOffsetMm, double angle)
        {
            float frontActuatorPosition = (float)frontActuatorPositionMm;
            float actuatorSpacing = (float)actuatorSpacingMm;
            float seatMeasurementOffset = (float)seatMeasurementOffsetMm;

            Vector3 zeroDegreePosition = new Vector3(0, frontActuatorPosition, 0);
            Vector3 rearActuatorPos = Vector3.Zero - zeroDegreePosition;
            Vector3 frontActuatorPos = new Vector3(-actuatorSpacing, 0, 0) - zeroDegreePosition;
            Vector3 unrotatedSeatOffset = new Vector3(-seatMeasurementOffset, 0, 0); // seat offset is defined as opposite X to the plugin axis

            // The angle arrives in degrees. Only the roll argument is set, so the rotation stays
            // in the X-Y plane.
            float angleRadians = (float)GeometryUtilities.DegreeToRadian(angle);
            Quaternion rot = Quaternion.CreateFromYawPitchRoll(0, 0, angleRadians);
            Matrix4x4 mat = Matrix4x4.CreateFromQuaternion(rot);

            Vector3 rotatedSeatOffset = Vector3.Transform(unrotatedSeatOffset, mat) + zeroDegreePosition;

            // Y of the rotated point is returned as sway and X as heave.
            return (rotatedSeatOffset.Y, rotatedSeatOffset.X);
        }


        static double RadiansToDegrees(double radians)
        {
            return radians * (180.0 / Math.PI);
        }

        /// <summary>
        /// Limits how fast a position may change. Each call moves at most ActuatorsSpikeMMPerSecond
        /// × clamped dt from the last stored output towards the requested position.
        /// </summary>
        double TruncateDisplacementsSpeed(MotionAxis axis, TLFrontRearAxisSettings currentSettings, double position, double timeDeltaSeconds, Action onLimitHit = null)
        {
            // Long frames are treated as 10 ms and very short ones as 2 ms. At 500 mm/s with a 16
            // ms frame, the step is 500 × 0.01 = 5 mm.
            timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.01);
            var maxDeltaThisFrame = currentSettings.ActuatorsSpikeMMPerSecond * timeDeltaSeconds;

            var result = 0.0;
            try
            {
                var currentPosition = position;
                var previousPosition = lastPositions.GetValueOrDefault(axis, 0);

                var diff = currentPosition - previousPosition;
                if (Math.Abs(diff) > maxDeltaThisFrame)
                {
                    // Steps exactly the allowed amount towards the target: from 0 towards 40 at 5
                    // mm per tick, the outputs are 5, 10, 15 and so on.
                    result = previousPosition + Math.Sign(diff) * maxDeltaThisFrame;
                    onLimitHit?.Invoke();
                }
                else
                {
                    // Normal motion: delta is within the allowed per-tick change.
                    result = currentPosition;
                }
            }
            finally
            {
                // Stores the returned value, not the raw input, so the next call measures its step
                // from what was actually output.
                lastPositions[axis] = result;
            }

            return result;
        }

        public static double ConvertToRadians(double angle)
        {
            return (Math.PI / 180) * angle;
        }
        public static double ConvertToDegrees(double angle)
        {
            return angle / (Math.PI / 180);
        }

        /// <summary>
        /// Runs before Update, so Update rate-limits values that are already bounded. Each helper
        /// returns a new MotionState, and the front is handled before the rear.
        /// </summary>
        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            state = LimitFront(Settings, state, Settings.BoundsEasing ? GetMotionAxisMaxValue(Models.MotionAxis.ExtraTLFrontMm) : null);
            state = LimitRear(Settings, state, Settings.BoundsEasing ? GetMotionAxisMaxValue(Models.MotionAxis.ExtraTLRearMm) : null);
            return state;
        }

        /// <summary>
        /// Each read builds a new editor bound to this axis.
        /// </summary>
        public override Control SettingsControl => new TLFrontRearAxisSettingsEditor()
        {
            Axis = this
        };

        public override void ResetSetupWarnings()
        {
        }

        /// <summary>
        /// An enabled limit applies alone when BoundsEasing is off, or as the smaller of the limit
        /// and half the stroke when it is on. Without an enabled limit, half the stroke applies
        /// only with easing on; otherwise an unchanged copy is returned. With a 150 mm stroke and
        /// limit 50, the bound is 50.
        /// </summary>
        private static IMotionState LimitFront(TLFrontRearAxisSettings settings, IMotionState state, double? defaultBound)
        {
            var res = new Models.MotionState(state);
            if (settings.FrontLimit.Enabled)
            {
                res.ExtraTLFrontMm = AxisLimitingHelper.ScaleShort(Math.Min(defaultBound ?? double.MaxValue, settings.FrontLimit.Limit), res.ExtraTLFrontMm);
            }
            else if (defaultBound.HasValue)
            {
                res.ExtraTLFrontMm = AxisLimitingHelper.ScaleShort(defaultBound.Value, res.ExtraTLFrontMm);
            }
            return res;
        }

        /// <summary>
        /// Same rules as LimitFront, applied to ExtraTLRearMm with RearLimit and the rear stroke.
        /// </summary>
        private static IMotionState LimitRear(TLFrontRearAxisSettings settings, IMotionState state, double? defaultBound)
        {
            var res = new Models.MotionState(state);
            if (settings.RearLimit.Enabled)
            {
                res.ExtraTLRearMm = AxisLimitingHelper.ScaleShort(Math.Min(defaultBound ?? double.MaxValue, settings.RearLimit.Limit), res.ExtraTLRearMm);
            }
            else if (defaultBound.HasValue)
            {
                res.ExtraTLRearMm = AxisLimitingHelper.ScaleShort(defaultBound.Value, res.ExtraTLRearMm);
            }
            return res;
        }

        public override void ResetStatesBeforeStarting()
        {
        }
    }
}
