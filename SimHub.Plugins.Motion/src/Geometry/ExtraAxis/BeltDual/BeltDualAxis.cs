/*
 * Drives two belt tensioners, left and right, as one extra axis. Premix folds the shared centre
 * tension into each side before any limiting. Update then applies the base class's speed
 * truncation to each side, using one centre offset and park position computed for both. It writes
 * both positions as percentages with their working-range centres and passes the result through a
 * transition object. That object is created on the first call and reused for later calls.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltDual
{
    public class BeltDualAxis : BeltCommon.BeltAxisBase, IMotionExtraAxis
    {
        public override string Name => "Dual belt tensioner (Left + Right)";

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.BeltLeft;
            yield return ActuatorRole.BeltRight;
        }

        /// <summary>
        /// The inclusion flags are ignored; both side axes are always returned.
        /// </summary>
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.ExtraBeltTensionerLeftPercent;
            yield return MotionAxis.ExtraBeltTensionerRightPercent;
        }
        /// <summary>
        /// The centre value is added to each side and then zeroed, so it is not counted again
        /// downstream. Example: centre 20, left 5, right −10 give left 25, right 10, centre 0.
        /// </summary>
        public override IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            return new MotionState(state)
            {
                ExtraBeltTensionerLeftPercent = state.ExtraBeltTensionerCenterPercent + state.ExtraBeltTensionerLeftPercent,
                ExtraBeltTensionerRightPercent = state.ExtraBeltTensionerCenterPercent + state.ExtraBeltTensionerRightPercent,
                ExtraBeltTensionerCenterPercent = 0.0
            };
        }

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            if (motionAxis == MotionAxis.ExtraBeltTensionerLeftPercent)
                return 100;

            if (motionAxis == MotionAxis.ExtraBeltTensionerRightPercent)
                return 100;

            return null;
        }

        public override double? GetMotionAxisMinValue(MotionAxis motionAxis)
        {
            // Both sides use the same lower bound. When the centre can be changed, the floor comes
            // from the settings; otherwise it is 0. The maximum is 100 for both.
            if (motionAxis == MotionAxis.ExtraBeltTensionerLeftPercent)
                return CanChangeCenter ? Settings.MaxReleasePercent : 0;

            if (motionAxis == MotionAxis.ExtraBeltTensionerRightPercent)
                return CanChangeCenter ? Settings.MaxReleasePercent : 0;

            return null;
        }

        public override GeometryResult Update(ITimeData timeData,
                                                IMotionState state,
                                                BeltCommon.BeltAxisSettings currentSettings,
                                                IMotionInputData currentMotionInputData,
                                                MotionStateContext motionStateContext)
        {
            GeometryResult toReturn = new GeometryResult();

            // Computed once and passed to both sides so left and right share the same offset and
            // park target in this update.
            double axisCenterOffset = GetCenterOffset(timeData, currentSettings);
            double? axisParkPosition = GetParkPosition(timeData, currentMotionInputData, motionStateContext.IsSimulatedState);

            // Each side is speed-limited separately using the clamped time step from timeData.
            BeltResult resLeft = TruncateDisplacementsSpeed(timeData, MotionAxis.ExtraBeltTensionerLeftPercent, currentSettings, state.ExtraBeltTensionerLeftPercent, timeData.ClampedDtSeconds, null, currentMotionInputData, axisCenterOffset, axisParkPosition);
            BeltResult resRight = TruncateDisplacementsSpeed(timeData, MotionAxis.ExtraBeltTensionerRightPercent, currentSettings, state.ExtraBeltTensionerRightPercent, timeData.ClampedDtSeconds, null, currentMotionInputData, axisCenterOffset, axisParkPosition);

            toReturn.SetAxisPosition(ActuatorRole.BeltLeft, 100, ActuatorMovementUnit.Percent, resLeft.Result);
            toReturn.SetAxisPosition(ActuatorRole.BeltRight, 100, ActuatorMovementUnit.Percent, resRight.Result);
            // Maps the working-range centre with x·2 − 1, so 0.5 becomes 0, 0.75 becomes 0.5 and 0
            // becomes −1.
            toReturn.UnscaledAxisCenter[ActuatorRole.BeltLeft] = resLeft.WorkingRangeCenter * 2.0 - 1.0;
            toReturn.UnscaledAxisCenter[ActuatorRole.BeltRight] = resRight.WorkingRangeCenter * 2.0 - 1.0;
            // The transition is created lazily from the first result and then reused, so every
            // later result passes through the same object.
            GeometryResultTransition = GeometryResultTransition ?? new Transitions.GeometryResultTransition(toReturn);
            return GeometryResultTransition.DoTransition(timeData, toReturn);
        }

    }
}
