namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public enum ChangeDetection
    {
        None,
        Handled,
        Unhandled
    }
}
