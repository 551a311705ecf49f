/*
 * Shows the data core plugin's computed remaining-laps fuel figure, ignoring the passed game data,
 * with "laps" as unit and 5 as preview.
 */
using SimHub.Plugins.DataPlugins.DataCore;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class FuelRemainingLaps : DoubleBehaviorBase {
        public FuelRemainingLaps() : base("Telemetry",
            "Fuel remaining laps", 5,
            data => DataCorePlugin.Instance.properties.Computed_Fuel_RemainingLaps.Value,
            () => "laps") {
        }
    }
}
