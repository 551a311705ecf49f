/*
 * Five vertical alignments for child items; Absolute is value 0 and the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ChildVerticalAlignment
    {
        Absolute,
        Top,
        Center,
        Bottom,
        Stretch,
    }
}
