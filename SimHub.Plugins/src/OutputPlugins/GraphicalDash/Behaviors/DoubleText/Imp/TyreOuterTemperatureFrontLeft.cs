/*
 * Shows the front-left tyre's outer temperature from the newest game data, in the Telemetry
 * category, followed by a degree sign.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreOuterTemperatureFrontLeft : DoubleBehaviorBase
    {
        public TyreOuterTemperatureFrontLeft()
            : base("Telemetry",
                  "Tyre Outer Temperature Front Left",
                  20,
                (data) => data.NewData.TyreTemperatureFrontLeftOuter,
                () => "°",
                true)
        {
        }
    }
}
