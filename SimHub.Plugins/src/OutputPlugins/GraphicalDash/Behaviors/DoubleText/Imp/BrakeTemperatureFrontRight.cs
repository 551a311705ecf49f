/*
 * Shows the front-right brake temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class BrakeTemperatureFrontRight : DoubleBehaviorBase
    {
        public BrakeTemperatureFrontRight() : base("Telemetry", "Brake Temperature Front Right", 20,
            d => d.NewData.BrakeTemperatureFrontRight, () => "°") { }
    }
}
