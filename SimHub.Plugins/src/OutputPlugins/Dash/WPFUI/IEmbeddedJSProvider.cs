/*
 * Exposes an embedded JavaScript extension, its editable source text, and a switch for strict JS
 * isolation.
 */
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    public interface IEmbeddedJSProvider
    {
        JSExtension EmbeddedJsExtension { get; }
        
        string EmbeddedJavascript { get; set; }
        
        bool UseStrictJSIsolation { get; set; }
    }
}
