
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp;

/// <summary>
/// Its name, designer value and value provider go to TimespanBehaviorBase, which does the rest.
/// </summary>
public class SessionBestTime : TimespanBehaviorBase
{
    public SessionBestTime() : base("Telemetry", "Session Best Time", System.TimeSpan.FromSeconds(92.345), data => data.NewData?.BestLapTime, TimeFormat.ShortTime)
    {
    }
}
