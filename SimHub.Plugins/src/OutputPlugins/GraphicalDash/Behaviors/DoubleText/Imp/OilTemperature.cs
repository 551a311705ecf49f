/*
 * Shows oil temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class OilTemperature : DoubleBehaviorBase {
        public OilTemperature() : base("Telemetry", "Oil Temperature", 20, data => data.NewData.OilTemperature, () => "°") {
        }
    }
}
