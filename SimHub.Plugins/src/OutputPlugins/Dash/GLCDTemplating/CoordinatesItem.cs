/*
 * Abstract base for template items that hold an X and Y position as expression values.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public abstract class CoordinatesItem : TemplatingCommon.BaseItem, TemplatingCommon.ITemplateItem, ICoordinatesItem
    {
        public ExpressionValue X { get; set; }

        public ExpressionValue Y { get; set; }
    }
}
