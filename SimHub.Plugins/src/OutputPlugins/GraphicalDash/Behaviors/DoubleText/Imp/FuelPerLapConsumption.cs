/*
 * Shows computed fuel used per lap from the data core plugin, ignoring the passed game data. It
 * uses the local fuel unit and previews 2.25.
 */
using SimHub.Plugins.DataPlugins.DataCore;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class FuelPerLapConsumption : DoubleBehaviorBase {
        public FuelPerLapConsumption() : base("Telemetry",
            "Fuel per lap", 2.25,
            data => DataCorePlugin.Instance.properties.Computed_Fuel_LitersPerLap.Value,
            () => PluginManager.Instance.GameManager.GameUnitSettings.LocalFuelUnit.ToString()) {
        }
    }
}
