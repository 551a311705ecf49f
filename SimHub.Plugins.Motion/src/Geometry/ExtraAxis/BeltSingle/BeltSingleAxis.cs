/*
 * Drives a single center belt-tensioner axis, reading one percent input and writing one BeltCenter
 * output. Each Update works out the current center offset and park position, then passes the
 * state's tensioner percent through the base class's displacement and speed truncation. The
 * truncated value becomes a 0 to 100 percent position, and the working-range center is rescaled
 * for the unscaled center. A transition object built on the first Update smooths every later
 * result.
 */
using System.Collections.Generic;
using SimHub.Plugins.Motion.Outputs;
using ActuatorOrdering = SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using GeometryResult = SimHub.Plugins.Motion.Geometry.GeometryResult;


namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltSingle
{
    public class BeltSingleAxis : BeltCommon.BeltAxisBase
    {
        public override string Name => "Single belt tensioner";

        public override IEnumerable<ActuatorOrdering.ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorOrdering.ActuatorRole.BeltCenter;
        }

        public override IEnumerable<Models.MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return Models.MotionAxis.ExtraBeltTensionerCenterPercent;
        }

        public override double? GetMotionAxisMaxValue(Models.MotionAxis motionAxis)
        {
            if (motionAxis == Models.MotionAxis.ExtraBeltTensionerCenterPercent) return 100;
            return null;
        }

        public override double? GetMotionAxisMinValue(Models.MotionAxis motionAxis)
        {
            // Only the tensioner axis has bounds; other axes return null. When the center can
            // change, the lower bound is the configured release percent, otherwise 0.
            if (motionAxis == Models.MotionAxis.ExtraBeltTensionerCenterPercent) return CanChangeCenter ? Settings.MaxReleasePercent : 0;
            return null;
        }

        public override GeometryResult Update(Contracts.ITimeData timeData, Contracts.IMotionState state, BeltCommon.BeltAxisSettings currentSettings, Contracts.IMotionInputData currentMotionInputData, Core.MotionStateContext motionStateContext)
        {
            var currentGeometryResult = new GeometryResult();
            var currentCenterOffset = GetCenterOffset(timeData, currentSettings);
            var park = GetParkPosition(timeData, currentMotionInputData, motionStateContext.IsSimulatedState);
            var beltCenterResult = TruncateDisplacementsSpeed(timeData, Models.MotionAxis.ExtraBeltTensionerCenterPercent, currentSettings, state.ExtraBeltTensionerCenterPercent, timeData.ClampedDtSeconds, null, currentMotionInputData, currentCenterOffset, park);

            currentGeometryResult.SetAxisPosition(ActuatorOrdering.ActuatorRole.BeltCenter, 100, ActuatorMovementUnit.Percent, beltCenterResult.Result); // Value from 0 to 100
            // Rescales the center linearly: 0.5 becomes 0, 1 becomes 1, and 0 becomes -1.
            currentGeometryResult.UnscaledAxisCenter[ActuatorOrdering.ActuatorRole.BeltCenter] = beltCenterResult.WorkingRangeCenter * 2 - 1;

            // Built once from the first result and then reused, so later calls smooth from
            // previous output instead of restarting.
            GeometryResultTransition ??= new(currentGeometryResult);
            return GeometryResultTransition.DoTransition(timeData, currentGeometryResult); // Do smoothing
        }
    }
}
