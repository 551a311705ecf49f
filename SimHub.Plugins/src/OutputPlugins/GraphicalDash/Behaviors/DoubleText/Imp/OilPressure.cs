/*
 * Shows oil pressure from game data, followed by the local pressure unit read at each format.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class OilPressure : DoubleBehaviorBase {
        public OilPressure() : base("Telemetry", "Oil Pressure", 2.5, data => data.NewData.OilPressure, () => PluginManager.Instance.GameManager.GameUnitSettings.LocalPressureUnit.ToString()) {
        }
    }
}
