/*
 * Shows the total lap count from game data with no unit, previewing 75.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TotalLaps : DoubleBehaviorBase
    {
        public TotalLaps() : base("Telemetry", "Total Laps", 75, data => data.NewData.TotalLaps, null)
        {
        }
    }
}
