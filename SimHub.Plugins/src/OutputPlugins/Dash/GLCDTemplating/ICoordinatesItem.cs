/*
 * Items positioned by two ExpressionValue coordinates, X and Y, each readable and settable.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public interface ICoordinatesItem
    {
        ExpressionValue X { get; set; }
        ExpressionValue Y { get; set; }
    }
}
