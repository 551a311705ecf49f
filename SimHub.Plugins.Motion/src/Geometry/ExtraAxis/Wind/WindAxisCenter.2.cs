/*
 * Wind geometry for the center channel only. It reads ExtraWindCenterPercent and drives the
 * WindCenter actuator, scaled by the center fan's maximum.
 */
using System.Collections.Generic;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;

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
        // The fan settings come from Settings.Center. The 100 stroke in Percent units matches the
        // 0..100 input range before NormalizeWind maps it to -1..1.
        res.SetAxisPosition(ActuatorRole.WindCenter, 100, ActuatorMovementUnit.Percent,
            NormalizeWind(state.ExtraWindCenterPercent, Settings.Center));
        return res;
    }
}
