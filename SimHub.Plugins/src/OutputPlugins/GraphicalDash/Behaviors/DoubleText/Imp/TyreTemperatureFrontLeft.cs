/*
 * Shows the front-left tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyreTemperatureFrontLeft : DoubleBehaviorBase {
        public TyreTemperatureFrontLeft() : base("Telemetry", "Tyre Temperature Front Left", 20,
            d => d.NewData.TyreTemperatureFrontLeft, () => "°") {
        }
    }
}
