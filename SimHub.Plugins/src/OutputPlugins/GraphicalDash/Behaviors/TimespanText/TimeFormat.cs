/*
 * Three time formats; Seconds is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText
{
    public enum TimeFormat
    {
        Seconds,
        ShortTime,
        FullTime
    }
}
