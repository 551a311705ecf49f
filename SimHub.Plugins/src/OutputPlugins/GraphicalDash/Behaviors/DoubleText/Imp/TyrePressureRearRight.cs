/*
 * Shows rear-right tyre pressure from game data, followed by the local pressure unit read at each
 * format, previewing 2.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyrePressureRearRight : DoubleBehaviorBase {
        public TyrePressureRearRight() : base("Telemetry", "Tyre Pressure Rear Right", 2,
            d => d.NewData.TyrePressureRearRight,
            () => PluginManager.Instance.GameManager.GameUnitSettings.LocalPressureUnit.ToString()) {
        }
    }
}
