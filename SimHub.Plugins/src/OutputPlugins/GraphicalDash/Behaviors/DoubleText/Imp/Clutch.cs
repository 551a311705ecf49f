/*
 * Shows clutch input in percent, cast to int so 62.9 becomes 62.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class Clutch : DoubleBehaviorBase {
        public Clutch() : base("Telemetry", "Clutch", 50, data => (int)data.NewData.Clutch, () => "%") {
        }
    }
}
