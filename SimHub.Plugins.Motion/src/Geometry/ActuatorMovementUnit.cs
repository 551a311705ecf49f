/*
 * Movement unit: none, millimetres, degrees or percent; None is the default value.
 */
namespace SimHub.Plugins.Motion.Geometry
{
    public enum ActuatorMovementUnit
    {
        None, Mm, Degrees, Percent
    }
}
