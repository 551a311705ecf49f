/*
 * Shows the front-left inner tyre temperature from game data with a degree unit, previewing 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreInnerTemperatureFrontLeft : DoubleBehaviorBase
    {
        public TyreInnerTemperatureFrontLeft() : base("Telemetry", "Tyre Inner Temperature Front Left", 20,
            d => d.NewData.TyreTemperatureFrontLeftInner, () => "°")
        {
        }
    }
}
