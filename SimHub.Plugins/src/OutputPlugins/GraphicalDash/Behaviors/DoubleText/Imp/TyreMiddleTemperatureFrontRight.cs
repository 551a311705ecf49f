/*
 * Shows the front-right tyre's middle temperature from the newest game data, in the Telemetry
 * category, followed by a degree sign.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreMiddleTemperatureFrontRight : DoubleBehaviorBase
    {
        public TyreMiddleTemperatureFrontRight()
            : base("Telemetry",
                  "Tyre Middle Temperature Front Right",
                  20,
                (data) => data.NewData.TyreTemperatureFrontRightMiddle,
                () => "°",
                true)
        {
        }
    }
}
