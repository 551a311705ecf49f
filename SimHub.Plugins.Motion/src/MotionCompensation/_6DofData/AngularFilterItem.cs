/*
 * FilterItem variant whose own ActuatorLag starts at acceleration 300 and max velocity 15, a tenth
 * of the linear variant's velocity.
 */
namespace SimHub.Plugins.Motion.MotionCompensation._6DofData;

public class AngularFilterItem(string code, bool hasPhysicalInput, bool hasPlatformSensor, string friendlyName)
    : FilterItem(code, hasPhysicalInput, hasPlatformSensor, friendlyName)
{
    public override ActuatorLag ActuatorLag { get; } = new()
    {
        Acceleration = 300,
        MaxVelocity = 15
    };
}
