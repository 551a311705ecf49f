/*
 * Shows the maximum fuel amount with the current local fuel unit, previewing 100 in the designer.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class FuelCapacity : DoubleBehaviorBase {
        public FuelCapacity() : base("Telemetry", "Fuel Capacity", 100, data => data.NewData.MaxFuel, () => PluginManager.Instance.GameManager.GameUnitSettings.LocalFuelUnit.ToString()) {
        }
    }
}
