/*
 * Shows the rear-left inner tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreInnerTemperatureRearLeft : DoubleBehaviorBase
    {
        public TyreInnerTemperatureRearLeft() : base("Telemetry", "Tyre Inner Temperature Rear Left", 20,
            d => d.NewData.TyreTemperatureRearLeftInner, () => "°")
        {
        }
    }
}
