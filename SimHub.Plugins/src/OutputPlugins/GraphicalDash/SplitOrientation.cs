/*
 * Screen split layouts; NoSplit is 0, the others name the axis and the primary side.
 */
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
