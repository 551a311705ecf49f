/*
 * Passes the six pose axes straight through as a primary motion geometry, with no actuator
 * kinematics, and pairs it with an empty settings class. Update folds a haptic pose derived from
 * corner values back into pitch, roll and heave. The axis, limit and haptics methods describe
 * which inputs it accepts and which corner components it produces. It declares no output actuator
 * roles.
 */
using System.Collections.Generic;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.G6Bypass.UI;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass
{
    /// <summary>
    /// Adds nothing to the base settings, so the geometry has no options of its own.
    /// </summary>
    public class Geometry6DOFsBypassSettings : GeometrySettingsBase
    {
        public Geometry6DOFsBypassSettings() { }
    }

    public class Geometry6DOFsBypass : MotionGeometryBase<Geometry6DOFsBypassSettings>
    {
        private SixDofInput lastValidInput = null;

        public Geometry6DOFsBypass()
        {
        }

        public override bool Has3DView => false;

        public override string Name => "6DOFs Bypass";
        public override string GeometryComment => "This geometry produces a 6DOFs pose output bypassing any kinematic transformation. It is intended to be used with motion systems that natively support pose inputs instead of actuators positions.";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/6DofsBypassPreview.png";
        public override bool IsPrimaryGeometry => true;
        public override string SettingsResume => "Produce a 6dofs pose";
       
        public override Control SettingsControl => null;

        public override void UpdateUIData() { }

        /// <summary>
        /// Yields four components in front-left, front-right, rear-left, rear-right order, indexing
        /// both arrays by the Corner value, so both arrays need an entry for each of these corners.
        /// When alternateSourceValues is given it replaces only the source value, and the elevation
        /// still comes from cornerElevation.
        /// </summary>
        public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null)
        {
            var sourceValues = alternateSourceValues ?? cornerElevation;
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontLeftMm, sourceValues[(int)Corner.FrontLeft], cornerElevation[(int)Corner.FrontLeft], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontRightMm, sourceValues[(int)Corner.FrontRight], cornerElevation[(int)Corner.FrontRight], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearLeftMm, sourceValues[(int)Corner.RearLeft], cornerElevation[(int)Corner.RearLeft], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearRightMm, sourceValues[(int)Corner.RearRight], cornerElevation[(int)Corner.RearRight], maxInputValue, cornerDisplacementMm, clamp);
        }

        /// <summary>
        /// The six pose axes are listed first in every case, and the four corner axes follow only
        /// when includeDirects is true.
        /// </summary>
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.YawDegrees;
            yield return MotionAxis.PitchDegrees;
            yield return MotionAxis.RollDegrees;
            yield return MotionAxis.HeaveMm;
            yield return MotionAxis.SwayMm;
            yield return MotionAxis.SurgeMm;

            // Direct is for future use.
            if (includeDirects)
            {
                yield return MotionAxis.CornerFrontLeftMm;
                yield return MotionAxis.CornerFrontRightMm;
                yield return MotionAxis.CornerRearLeftMm;
                yield return MotionAxis.CornerRearRightMm;
            }
        }

        public override HapticPattern GetIdealHapticPattern()
        {
            return HapticPattern.Corner;
        }

        /// <summary>
        /// Rotations are capped at 20 degrees and translations at 200 mm. Any other axis, including
        /// the corner axes, falls back to 1.
        /// </summary>
        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            switch (motionAxis)
            {
                case MotionAxis.PitchDegrees:
                case MotionAxis.YawDegrees:
                case MotionAxis.RollDegrees:
                    return 20;
                case MotionAxis.HeaveMm:
                case MotionAxis.SwayMm:
                case MotionAxis.SurgeMm:
                    return 200;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Yields nothing, because the output is the pose itself and there are no actuator roles to
        /// order.
        /// </summary>
        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield break;
        }

        /// <summary>
        /// Builds the result on a new MotionState made from the incoming state and packs its six
        /// axes into a SixDofInput. That input derives corner values from state2 and a haptic pose
        /// from them, and the axes are then written back. Yaw, surge and sway pass through
        /// unchanged. Pitch loses the haptic pitch, while roll and heave gain the haptic roll and
        /// heave. For example, pitch 5 with haptic pitch 1 becomes 4.
        /// </summary>
        public override GeometryResult Update(ITimeData timeData, IMotionState state, Geometry6DOFsBypassSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var state2 = new MotionState(state);
            var geometryResult = new GeometryResult() { MotionState = state2 };

            var motionStateData = new SixDofInput();
            motionStateData.Pitch = state2.PitchDegrees;
            motionStateData.Yaw = state2.YawDegrees;
            motionStateData.Roll = state2.RollDegrees;
            motionStateData.Surge = state2.SurgeMm;
            motionStateData.Sway = state2.SwayMm;
            motionStateData.Heave = state2.HeaveMm;

            motionStateData.SetCorners(state2);

            var haptics = motionStateData.GetHapticsPose();

            // Compensate pitch here to cancel haptics cross talk
            state2.PitchDegrees = motionStateData.Pitch - haptics.Pitch;
            state2.YawDegrees = motionStateData.Yaw;
            state2.RollDegrees = motionStateData.Roll + haptics.Roll;

            state2.SurgeMm = motionStateData.Surge;
            state2.SwayMm = motionStateData.Sway;
            state2.HeaveMm = motionStateData.Heave + haptics.Heave;

            // Motion compensation uses a zero rotation center and treats yaw as primary.
            geometryResult.MotionCompensationRotationCenter = new RotationCenter()
            {
                Surge = 0,
                Sway = 0,
                Heave = 0
            };
            geometryResult.MotionCompensationHasPrimaryYaw = true;

            return geometryResult;
        }

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {

        }
    }
}
