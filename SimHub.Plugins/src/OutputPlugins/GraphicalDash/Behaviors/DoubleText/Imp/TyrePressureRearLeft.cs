/*
 * Shows rear-left tyre pressure from game data, followed by the local pressure unit read at each
 * format, previewing 2.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyrePressureRearLeft : DoubleBehaviorBase {
        public TyrePressureRearLeft() : base("Telemetry", "Tyre Pressure Rear Left", 2,
            d => d.NewData.TyrePressureRearLeft,
            () => PluginManager.Instance.GameManager.GameUnitSettings.LocalPressureUnit.ToString()) {
        }
    }
}
