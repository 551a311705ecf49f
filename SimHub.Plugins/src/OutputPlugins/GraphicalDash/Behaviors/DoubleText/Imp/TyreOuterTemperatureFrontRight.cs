/*
 * Shows the front-right tyre's outer temperature from the newest game data, in the Telemetry
 * category, followed by a degree sign.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreOuterTemperatureFrontRight : DoubleBehaviorBase
    {
        public TyreOuterTemperatureFrontRight()
            : base("Telemetry",
                  "Tyre Outer Temperature Front Right",
                  20,
                (data) => data.NewData.TyreTemperatureFrontRightOuter,
                () => "°",
                true)
        {
        }
    }
}
