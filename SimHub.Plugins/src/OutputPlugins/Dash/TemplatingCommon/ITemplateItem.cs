/*
 * Template items expose a Visible ExpressionValue that is both read and written.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;


namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public interface ITemplateItem
    {
        ExpressionValue Visible { get; set; }
        
    }
}
