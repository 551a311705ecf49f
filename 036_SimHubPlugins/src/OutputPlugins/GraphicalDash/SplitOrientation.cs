namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum SplitOrientation
    {
        NoSplit,
        HorizontalPrimaryLeft,
        HorizontalPrimaryRight,
        VerticalPrimaryTop,
        VerticalPrimaryBottom
    }
}
