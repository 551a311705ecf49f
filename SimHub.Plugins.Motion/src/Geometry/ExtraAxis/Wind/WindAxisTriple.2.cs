/*
 * Wind geometry for all three channels. Left, center and right percents are each scaled by their
 * own fan settings and sent to their own actuators. Because all three input axes are listed,
 * AllFans returns every fan for this geometry.
 */
using System.Collections.Generic;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;

public class WindAxisTriple : WindAxisBase
{
    public override string SettingsResume => "Left + Center + Right channels";

    /// <summary>
    /// The order is left, center, right, and GetOutputAxis uses the same order.
    /// </summary>
    public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
    {
        yield return MotionAxis.ExtraWindLeftPercent;
        yield return MotionAxis.ExtraWindCenterPercent;
        yield return MotionAxis.ExtraWindRightPercent;
    }

    public override IEnumerable<ActuatorRole> GetOutputAxis()
    {
        yield return ActuatorRole.WindLeft;
        yield return ActuatorRole.WindCenter;
        yield return ActuatorRole.WindRight;
    }

    public override GeometryResult Update(ITimeData timeData, IMotionState state, WindAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
    {
        var res = new GeometryResult();
        // The three channels are normalized independently using Settings.Left, Settings.Center and
        // Settings.Right. With every input at 50% and every cap at 100, all three actuators get 0.
        res.SetAxisPosition(ActuatorRole.WindLeft, 100, ActuatorMovementUnit.Percent,
            NormalizeWind(state.ExtraWindLeftPercent, Settings.Left));
        res.SetAxisPosition(ActuatorRole.WindCenter, 100, ActuatorMovementUnit.Percent,
            NormalizeWind(state.ExtraWindCenterPercent, Settings.Center));
        res.SetAxisPosition(ActuatorRole.WindRight, 100, ActuatorMovementUnit.Percent,
            NormalizeWind(state.ExtraWindRightPercent, Settings.Right));
        return res;
    }
}
