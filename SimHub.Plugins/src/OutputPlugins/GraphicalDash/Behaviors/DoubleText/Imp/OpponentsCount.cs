/*
 * Shows the opponent count from game data; with a null unit provider, no unit is ever appended.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class OpponentsCount : DoubleBehaviorBase
    {
        public OpponentsCount()
            :base("Telemetry", "Opponents count", 8, data => data.NewData.OpponentsCount, null)
        {
            
        }
    }
}
