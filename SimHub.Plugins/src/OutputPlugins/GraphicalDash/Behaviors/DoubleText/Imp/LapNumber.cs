/*
 * Shows the current lap number; the null unit provider means no unit is ever appended.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class LapNumber : DoubleBehaviorBase
    {
        public LapNumber() : base("Telemetry", "Lap Number", 35, data => data.NewData.CurrentLap, null)
        {
        }
    }
}
