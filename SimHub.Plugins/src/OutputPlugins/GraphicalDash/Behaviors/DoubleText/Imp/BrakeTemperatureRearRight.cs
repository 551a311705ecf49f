/*
 * Shows the rear-right brake temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class BrakeTemperatureRearRight : DoubleBehaviorBase
    {
        public BrakeTemperatureRearRight() : base("Telemetry", "Brake Temperature Rear Right", 20,
            d => d.NewData.BrakeTemperatureRearRight, () => "°") { }
    }
}
