/*
 * Shows how many opponents are in the player's class, with no unit because the unit provider is
 * null.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class OpponentsCountPlayerClass : DoubleBehaviorBase
    {
        public OpponentsCountPlayerClass()
            :base("Telemetry", "Opponents count in player class", 8, data => data.NewData.PlayerClassOpponentsCount, null)
        {
            
        }
    }
}
