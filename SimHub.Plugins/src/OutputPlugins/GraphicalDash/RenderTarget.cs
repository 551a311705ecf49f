/*
 * Split render targets, primary or secondary; PrimarySplit is 0, the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum RenderTarget
    {
        PrimarySplit,
        SecondarySplit
    }
}
