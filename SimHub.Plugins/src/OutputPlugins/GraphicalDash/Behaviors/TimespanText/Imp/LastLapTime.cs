
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp;

/// <summary>
/// Its name, designer value and value provider go to TimespanBehaviorBase, which does the rest.
/// </summary>
public class LastLapTime : TimespanBehaviorBase
{
    public LastLapTime() : base("Telemetry", "Last Lap Time", System.TimeSpan.FromSeconds(92.345), data => data.NewData?.LastLapTime, TimeFormat.ShortTime)
    {
    }
}
