/*
 * Shows the rear-right inner tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreInnerTemperatureRearRight : DoubleBehaviorBase
    {
        public TyreInnerTemperatureRearRight() : base("Telemetry", "Tyre Inner Temperature Rear Right", 20,
            d => d.NewData.TyreTemperatureRearRightInner, () => "°")
        {
        }
    }
}
