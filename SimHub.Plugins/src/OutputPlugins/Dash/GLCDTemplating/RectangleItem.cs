/*
 * Drawable template item adding width, height, fill and corner radius as expression values.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class RectangleItem : DrawableItem, TemplatingCommon.ITemplateItem
    {
        public ExpressionValue Width { get; set; }

        public ExpressionValue Height { get; set; }

        public ExpressionValue Fill { get; set; }

        public ExpressionValue CornerRadius { get; set; }
    }
}
