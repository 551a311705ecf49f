/*
 * Shows front-left tyre pressure from game data, followed by the local pressure unit read at each
 * format, previewing 2.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class TyrePressureFrontLeft : DoubleBehaviorBase {
        public TyrePressureFrontLeft() : base("Telemetry", "Tyre Pressure Front Left", 2,
            d => d.NewData.TyrePressureFrontLeft,
            () => PluginManager.Instance.GameManager.GameUnitSettings.LocalPressureUnit.ToString()) {
        }
    }
}
