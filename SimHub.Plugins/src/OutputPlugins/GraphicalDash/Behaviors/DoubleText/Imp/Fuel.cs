/*
 * Shows current fuel; the unit is read from the game's local fuel unit setting on each format.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class Fuel : DoubleBehaviorBase {
        public Fuel() : base("Telemetry", "Fuel", 50, data => data.NewData.Fuel, () => PluginManager.Instance.GameManager.GameUnitSettings.LocalFuelUnit.ToString()) {
        }
    }
}
