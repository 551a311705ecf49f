/*
 * Shows track position as a percentage: a fraction of 0.25 times 100 gives 25.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class LapPercentage : DoubleBehaviorBase {
        public LapPercentage() : base("Telemetry", "Lap percentage", 25,
            d => d.NewData.TrackPositionPercent * 100d, () => "%") {
        }
    }
}
