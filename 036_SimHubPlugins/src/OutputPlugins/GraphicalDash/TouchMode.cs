namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum TouchMode
    {
        Simplified,
        Regular
    }
}
