/*
 * Gauge alignment; LeftOrBottom pairs left with bottom, RightOrTop pairs right with top.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum GaugeAlignment
    {
        LeftOrBottom, Center, RightOrTop
    }
}
