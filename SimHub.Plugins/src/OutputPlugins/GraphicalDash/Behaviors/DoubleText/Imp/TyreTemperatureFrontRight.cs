/*
 * Shows the front-right tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyreTemperatureFrontRight : DoubleBehaviorBase {
        public TyreTemperatureFrontRight() : base("Telemetry", "Tyre Temperature Front Right", 20,
            d => d.NewData.TyreTemperatureFrontRight, () => "°") {
        }
    }
}
