namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public interface ICoordinatesItem
    {
        ExpressionValue X { get; set; }
        ExpressionValue Y { get; set; }
    }
}
