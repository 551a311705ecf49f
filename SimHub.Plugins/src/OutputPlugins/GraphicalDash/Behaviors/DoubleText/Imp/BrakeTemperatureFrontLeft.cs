/*
 * Shows the front-left brake temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class BrakeTemperatureFrontLeft : DoubleBehaviorBase
    {
        public BrakeTemperatureFrontLeft() : base("Telemetry", "Brake Temperature Front Left", 20,
            d => d.NewData.BrakeTemperatureFrontLeft, () => "°") { }
    }
}
