/*
 * Three time text formats; Seconds is first, so it is the default value 0.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText
{
    public enum TimeFormat { Seconds, ShortTime, FullTime }
}
