/*
 * Shows brake input in percent, cast to int so 49.7 becomes 49.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class Brake : DoubleBehaviorBase {
        public Brake() : base("Telemetry", "Brake", 50, data => (int)data.NewData.Brake, () => "%") {
        }
    }
}
