/*
 * Shows the rear-left tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyreTemperatureRearLeft : DoubleBehaviorBase {
        public TyreTemperatureRearLeft() : base("Telemetry", "Tyre Temperature Rear Left", 20,
            d => d.NewData.TyreTemperatureRearLeft, () => "°") {
        }
    }
}
