
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp;

/// <summary>
/// Its name, designer value and value provider go to TimespanBehaviorBase, which does the rest.
/// </summary>
public class LapTime : TimespanBehaviorBase
{
    public LapTime() : base("Telemetry", "Lap Time", System.TimeSpan.FromSeconds(92.345), data => data.NewData?.CurrentLapTime, TimeFormat.ShortTime)
    {
    }
}
