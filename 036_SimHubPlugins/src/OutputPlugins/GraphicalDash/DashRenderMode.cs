namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum DashRenderMode
    {
        Default,
        WPF,
        HTMLWebView2
    }
}
