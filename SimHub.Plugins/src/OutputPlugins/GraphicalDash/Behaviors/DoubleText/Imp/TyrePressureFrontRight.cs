/*
 * Shows front-right tyre pressure from game data, followed by the local pressure unit read at each
 * format, previewing 2.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyrePressureFrontRight : DoubleBehaviorBase {
        public TyrePressureFrontRight() : base("Telemetry", "Tyre Pressure Front Right", 2,
            d => d.NewData.TyrePressureFrontRight,
            () => PluginManager.Instance.GameManager.GameUnitSettings.LocalPressureUnit.ToString()) {
        }
    }
}
