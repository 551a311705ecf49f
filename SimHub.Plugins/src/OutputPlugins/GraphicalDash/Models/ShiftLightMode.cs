/*
 * Three shift light modes; ShiftLight1 is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ShiftLightMode
    {
        ShiftLight1, ShiftLight2, RedLineReached
    }
}
