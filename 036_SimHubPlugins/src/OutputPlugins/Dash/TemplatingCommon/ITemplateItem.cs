using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public interface ITemplateItem
    {
        ExpressionValue Visible { get; set; }
    }
}
