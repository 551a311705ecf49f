/*
 * Template item adding X2 and Y2 expression values to the inherited position and color.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class LineItem : DrawableItem, TemplatingCommon.ITemplateItem
    {
        public ExpressionValue X2 { get; set; }
        public ExpressionValue Y2 { get; set; }
    }
}
