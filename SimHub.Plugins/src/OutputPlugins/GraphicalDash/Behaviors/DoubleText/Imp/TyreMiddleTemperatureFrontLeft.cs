/*
 * Shows the front-left tyre's middle temperature from the newest game data, in the Telemetry
 * category, followed by a degree sign.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreMiddleTemperatureFrontLeft : DoubleBehaviorBase
    {
        public TyreMiddleTemperatureFrontLeft()
            : base("Telemetry",
                  "Tyre Middle Temperature Front Left",
                  20,
                (data) => data.NewData.TyreTemperatureFrontLeftMiddle,
                () => "°",
                true)
        {
        }
    }
}
