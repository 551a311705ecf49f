/*
 * Holds option enums for these actuators: heave simulation direction or off, linear or fixed
 * design, and haptic pattern layout.
 */
namespace SimHub.Plugins.Motion.Geometry.G2Actuators
{
    public enum HeaveSimulation
    {
        /// <summary>
        /// Disabled is value 0, so an unset HeaveSimulation means disabled.
        /// </summary>
        Disabled,
        PositiveForward,
        PositiveBackward
    }

    public enum ActuatorDesign
    {
        Linear,
        Fixed
    }

    public enum HapticPattern
    {
        Front,
        Rear,
        LeftRight,
        Corner,
        Mono
    }


}
