/*
 * Shows the rear-right tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyreTemperatureRearRight : DoubleBehaviorBase {
        public TyreTemperatureRearRight() : base("Telemetry", "Tyre Temperature Rear Right", 20,
            d => d.NewData.TyreTemperatureRearRight, () => "°") {
        }
    }
}
