/*
 * Five horizontal alignments for child items; Absolute is value 0 and the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ChildHorizontalAlignment
    {
        Absolute,
        Left,
        Center,
        Right,
        Stretch,
    }
}
