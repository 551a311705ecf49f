/*
 * Single-fan wind geometry that reads only the center wind input and drives only the center fan
 * output.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind
{
    using Contracts;
    using Core;
    using global::SimHub.Plugins.Motion.Models;
    using Outputs.ActuatorOrdering;
    using System.Collections.Generic;

    public class WindAxisCenter : WindAxisBase
    {
        public override string SettingsResume => "Center channel";

        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.ExtraWindCenterPercent;
        }

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.WindCenter;
        }

        public override GeometryResult Update(ITimeData timeData, IMotionState state, WindAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var res = new GeometryResult();

            // The stroke of 100 in Percent units matches the 0 to 100 input range. The fan limit
            // comes from this.Settings.Center.
            res.SetAxisPosition(ActuatorRole.WindCenter, 100, ActuatorMovementUnit.Percent,
                NormalizeWind(state.ExtraWindCenterPercent, this.Settings.Center), null, false);

            return res;
        }
    }
}
