/*
 * Child layout, absolute, vertical, horizontal or stretch; Absolute is the default 0.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ChildsPositioning
    {
       Absolute, Vertical, Horizontal, Stretch
    }
}
