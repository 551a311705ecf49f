/*
 * Shows the rear-left tyre's outer temperature from the newest game data, in the Telemetry
 * category, followed by a degree sign.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreOuterTemperatureRearLeft : DoubleBehaviorBase
    {
        public TyreOuterTemperatureRearLeft()
            : base("Telemetry",
                  "Tyre Outer Temperature Rear Left",
                  20,
                (data) => data.NewData.TyreTemperatureRearLeftOuter,
                () => "°",
                true)
        {
        }
    }
}
