/*
 * Shows the live delta to the all-time best lap in seconds, looked up by property name through the
 * plugin manager. Any result that is not a double gives 0.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class LiveDeltaPersonnalBest : DoubleBehaviorBase {
        public LiveDeltaPersonnalBest() : base("Telemetry", "Personnal best lap time - Live delta", 3.125,
            d =>
            {
                return PluginManager.Instance.GetPropertyValue("PersistantTrackerPlugin.AllTimeBestLiveDeltaSeconds") is double value ? value : 0d ;
            }, () => "s", true) {
            
        }

        /// <summary>
        /// New settings start with a forced sign and one decimal.
        /// </summary>
        public override void DefaultSettingsCreated(DoubleBehaviorSettings settings) {
            settings.AlwaysAddSign = true;
            settings.Decimals = 1;
        }
    }
}
