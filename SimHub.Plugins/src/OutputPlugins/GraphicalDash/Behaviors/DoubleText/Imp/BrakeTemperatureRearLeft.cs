/*
 * Shows the rear-left brake temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class BrakeTemperatureRearLeft : DoubleBehaviorBase
    {
        public BrakeTemperatureRearLeft() : base("Telemetry", "Brake Temperature Rear Left", 20,
            d => d.NewData.BrakeTemperatureRearLeft, () => "°") { }
    }
}
