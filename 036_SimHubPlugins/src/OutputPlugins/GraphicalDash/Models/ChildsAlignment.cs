namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ChildsAlignment
    {
        LeftOrTop,
        Center,
        RightOrBottom
    }
}
