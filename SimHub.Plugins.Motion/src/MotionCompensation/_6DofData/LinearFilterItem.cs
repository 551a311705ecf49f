/*
 * FilterItem variant whose own ActuatorLag starts at acceleration 300 and max velocity 150, ten
 * times the angular variant's velocity.
 */
namespace SimHub.Plugins.Motion.MotionCompensation._6DofData;

public class LinearFilterItem(string code, bool hasPhysicalInput, bool hasPlatformSensor, string friendlyName)
    : FilterItem(code, hasPhysicalInput, hasPlatformSensor, friendlyName)
{
    public override ActuatorLag ActuatorLag { get; } = new()
    {
        Acceleration = 300,
        MaxVelocity = 150,
    };
}
