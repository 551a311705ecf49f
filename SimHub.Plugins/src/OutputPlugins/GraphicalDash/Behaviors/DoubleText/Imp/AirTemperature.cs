/*
 * Shows the game's air temperature with a degree unit, previewing 20 in the designer.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class AirTemperature : DoubleBehaviorBase {
        public AirTemperature() : base("Telemetry", "Air Temperature", 20, data => data.NewData.AirTemperature, () => "°") {
        }
    }
}
