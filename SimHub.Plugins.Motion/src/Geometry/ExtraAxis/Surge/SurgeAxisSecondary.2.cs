/*
 * Supplies the shared surge axis logic with the secondary actuator role and the extra secondary
 * surge axis. It writes the computed axis value into one of two secondary compensation fields,
 * chosen by the settings.
 */
using SimHub.Plugins.Motion.Attributes;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;

public class SurgeAxisSecondary : SurgeAxis
{
    public override string Name => "Secondary Surge";

    protected override ActuatorOrdering.ActuatorRole GetSurgeActuator() => ActuatorOrdering.ActuatorRole.SurgeAxisSecondary;

    protected override MotionAxis GetSurgeAxis() => MotionAxis.ExtraSurgeSecondaryMm;

    protected override void FillMotionCompensation(GeometryResult res, double axisVal)
    {
        // When surge rotates with the platform, the value goes to the top field. Otherwise it goes
        // to the floor field.
        if (Settings.SurgeIsRotatingWithPlatform)
        {
            res.MotionCompensationTopSurgeSecondaryAxis = axisVal;
        }
        else
        {
            res.MotionCompensationFloorSurgeSecondaryAxis = axisVal;
        }
    }
}
