/*
 * Shows maximum RPM with an RPM unit, cast to int so 7200.6 becomes 7200.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class RPMMax : DoubleBehaviorBase {
        public RPMMax() : base("Telemetry", "Max RPM", 7000, data => (int)data.NewData.MaxRpm, () => "RPM") {
        }
    }
}
