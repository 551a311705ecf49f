/*
 * Shows rear-left tyre wear from game data in percent, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyreWearRearLeft : DoubleBehaviorBase {
        public TyreWearRearLeft() : base("Telemetry", "Tyre Wear Rear Left", 20,
            d => d.NewData.TyreWearRearLeft, () => "%") {
        }
    }
}
