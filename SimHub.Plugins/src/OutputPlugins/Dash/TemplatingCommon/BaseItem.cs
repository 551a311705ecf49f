/*
 * Base for template items, giving each an expression controlling its visibility.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public abstract class BaseItem : ITemplateItem
    {
        #region ExpressionValues

        public GLCDTemplating.ExpressionValue Visible { get; set; }

        #endregion
    }
}
