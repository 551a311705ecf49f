/*
 * Two cleanup strategies, Lazy or Timer; Lazy is 0, so an unset value means Lazy.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public enum CleanupMode
    {
        Lazy,
        Timer
    }
}
