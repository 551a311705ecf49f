/*
 * Three shift light states; ShiftLight1 is 0 and RedLineReached is last, at 2.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ShiftLightMode
    {
        ShiftLight1,
        ShiftLight2,
        RedLineReached
    }
}
