/*
 * Vertical child placement; Absolute is 0, then top, center, bottom and stretch.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ChildVerticalAlignment
    {
        Absolute,
        Top,
        Center,
        Bottom,
        Stretch
    }
}
