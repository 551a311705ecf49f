/*
 * Shows front-right tyre wear from game data in percent, previewing 20 in the designer.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyreWearFrontRight : DoubleBehaviorBase {
        public TyreWearFrontRight() : base("Telemetry", "Tyre Wear Front Right", 20,
            d => d.NewData.TyreWearFrontRight, () => "%") {
        }
    }
}
