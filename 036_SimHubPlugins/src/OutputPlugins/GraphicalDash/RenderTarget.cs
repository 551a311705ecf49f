namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum RenderTarget
    {
        PrimarySplit,
        SecondarySplit
    }
}
