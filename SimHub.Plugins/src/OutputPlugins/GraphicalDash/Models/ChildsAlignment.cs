/*
 * Child alignment along either axis; LeftOrTop, value 0, serves both horizontal and vertical.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ChildsAlignment
    {
        LeftOrTop,
        Center,
        RightOrBottom
    }
}
