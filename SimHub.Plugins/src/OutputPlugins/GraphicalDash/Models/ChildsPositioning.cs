/*
 * Four ways to position child items; Absolute is value 0 and the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ChildsPositioning
    {
        Absolute,
        Vertical,
        Horizontal,
        Stretch
    }
}
