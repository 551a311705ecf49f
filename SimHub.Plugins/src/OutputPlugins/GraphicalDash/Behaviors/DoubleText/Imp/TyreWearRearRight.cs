/*
 * Shows rear-right tyre wear from game data in percent, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyreWearRearRight : DoubleBehaviorBase {
        public TyreWearRearRight() : base("Telemetry", "Tyre Wear Rear Right", 20,
            d => d.NewData.TyreWearRearRight, () => "%") {
        }
    }
}
