/*
 * Timespan text behavior that shows the last sector time from telemetry, with a 32.235-second
 * designer sample. It reports itself as not a sector behavior.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp;

public class LastSectorTime : TimespanBehaviorBase
{
    public LastSectorTime() : base("Telemetry", "Last Sector Time", System.TimeSpan.FromSeconds(32.235), data => data.NewData?.LastSectorTime, TimeFormat.ShortTime)
    {
    }

    public override bool IsSectorBehavior()
    {
        return false;
    }
}
