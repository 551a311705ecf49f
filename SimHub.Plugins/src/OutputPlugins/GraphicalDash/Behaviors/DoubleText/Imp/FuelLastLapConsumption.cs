/*
 * Shows the last lap's fuel consumption, taken from the data core plugin's computed property
 * rather than the passed game data. It uses the local fuel unit and previews 2.25.
 */
using SimHub.Plugins.DataPlugins.DataCore;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class FuelLastLapConsumption : DoubleBehaviorBase {
        public FuelLastLapConsumption() : base("Telemetry",
            "Last lap consumption", 2.25,
            data => DataCorePlugin.Instance.properties.Computed_Fuel_LastLapConsumption.Value,
            () => PluginManager.Instance.GameManager.GameUnitSettings.LocalFuelUnit.ToString()) {
        }
    }
}
