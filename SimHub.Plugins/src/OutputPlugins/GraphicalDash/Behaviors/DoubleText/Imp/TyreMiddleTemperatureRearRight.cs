/*
 * Shows the rear-right middle tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreMiddleTemperatureRearRight : DoubleBehaviorBase
    {
        public TyreMiddleTemperatureRearRight() : base("Telemetry", "Tyre Middle Temperature Rear Right", 20,
            d => d.NewData.TyreTemperatureRearRightMiddle, () => "°")
        {
        }
    }
}
