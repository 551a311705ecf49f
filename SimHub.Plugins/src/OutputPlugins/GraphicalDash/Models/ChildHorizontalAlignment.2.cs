/*
 * Horizontal child placement; Absolute is 0, then left, center, right and stretch.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ChildHorizontalAlignment
    {
        Absolute,
        Left,
        Center,
        Right,
        Stretch
    }
}
