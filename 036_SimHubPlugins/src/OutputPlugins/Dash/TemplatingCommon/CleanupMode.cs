namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public enum CleanupMode
    {
        Lazy,
        Timer
    }
}
