/*
 * Shows the front-right inner tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreInnerTemperatureFrontRight : DoubleBehaviorBase
    {
        public TyreInnerTemperatureFrontRight() : base("Telemetry", "Tyre Inner Temperature Front Right", 20,
            d => d.NewData.TyreTemperatureFrontRightInner, () => "°")
        {
        }
    }
}
