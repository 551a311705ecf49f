namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum AutoMode
    {
        GameConnected,
        AlwaysShown
    }
}
