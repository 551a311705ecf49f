/*
 * Extends the positioned template item with a Color expression value for drawable elements.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public abstract class DrawableItem : CoordinatesItem, TemplatingCommon.ITemplateItem
    {
        public ExpressionValue Color { get; set; }
    }
}
