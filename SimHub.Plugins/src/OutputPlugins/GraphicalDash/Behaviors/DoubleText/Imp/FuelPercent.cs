/*
 * Shows the computed fuel percentage from the data core plugin, ignoring the game data argument,
 * with a percent unit.
 */
using SimHub.Plugins.DataPlugins.DataCore;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class FuelPercent : DoubleBehaviorBase {
        public FuelPercent() : base("Telemetry",
            "Fuel percent", 50,
            data => DataCorePlugin.Instance.properties.Computed_Fuel_Percent.Value,
            () => "%") {
        }
    }
}
