/*
 * Three gauge alignments; LeftOrBottom is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum GaugeAlignment
    {
        LeftOrBottom,
        Center,
        RightOrTop
    }
}
