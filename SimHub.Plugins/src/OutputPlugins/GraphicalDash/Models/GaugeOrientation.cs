/*
 * Gauge direction, horizontal or vertical; Horizontal is 0, the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum GaugeOrientation
    {
        Horizontal,
        Vertical
    }
}
