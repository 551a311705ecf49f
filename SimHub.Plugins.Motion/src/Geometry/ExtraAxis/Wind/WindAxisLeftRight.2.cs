/*
 * Wind geometry for the left and right channels. Each side's percent is scaled by that side's fan
 * settings and sent to the matching actuator. The center channel is not read or driven.
 */
using System.Collections.Generic;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;

public class WindAxisLeftRight : WindAxisBase
{
    public override string SettingsResume => "Left + Right channels";

    /// <summary>
    /// Input axes and output roles are listed in the same left-then-right order.
    /// </summary>
    public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
    {
        yield return MotionAxis.ExtraWindLeftPercent;
        yield return MotionAxis.ExtraWindRightPercent;
    }

    public override IEnumerable<ActuatorRole> GetOutputAxis()
    {
        yield return ActuatorRole.WindLeft;
        yield return ActuatorRole.WindRight;
    }

    public override GeometryResult Update(ITimeData timeData, IMotionState state, WindAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
    {
        var res = new GeometryResult();
        // Each side is normalized on its own, so the left and right MaxPercent caps are
        // independent. Left 60% with MaxPercent 100 gives 0.2, whatever the right side is doing.
        res.SetAxisPosition(ActuatorRole.WindLeft, 100, ActuatorMovementUnit.Percent,
            NormalizeWind(state.ExtraWindLeftPercent, Settings.Left));
        res.SetAxisPosition(ActuatorRole.WindRight, 100, ActuatorMovementUnit.Percent,
            NormalizeWind(state.ExtraWindRightPercent, Settings.Right));
        return res;
    }
}
