/*
 * Supplies embedded JavaScript as settable text, a read-only JSExtension built around it, and a
 * strict-isolation switch.
 */
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    public interface IEmbeddedJSProvider
    {
        JSExtension EmbeddedJsExtension { get; }
        string EmbeddedJavascript { get ;set ;}
        bool UseStrictJSIsolation { get; set; }
    }
}
