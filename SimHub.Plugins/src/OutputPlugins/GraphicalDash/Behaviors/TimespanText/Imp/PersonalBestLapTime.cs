using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp;

/// <summary>
/// Its name, designer value and value provider go to TimespanBehaviorBase, which does the rest.
/// </summary>
public class PersonalBestLapTime : TimespanBehaviorBase
{
    public PersonalBestLapTime() : base("Telemetry", "Personal Best Lap Time", System.TimeSpan.FromSeconds(92.345), data => PluginManager.Instance?.GetPropertyValue("PersistantTrackerPlugin.AllTimeBest") as System.TimeSpan?, TimeFormat.ShortTime)
    {
    }
}
