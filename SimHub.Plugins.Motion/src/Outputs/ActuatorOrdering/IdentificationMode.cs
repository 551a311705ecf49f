/*
 * Identification modes, where None is 0 and LeftDown through All are 1 to 4.
 */
namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    public enum IdentificationMode
    {
        None = 0,
        LeftDown,
        UpRight,
        Absolute,
        All,
    }
}
