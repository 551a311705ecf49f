/*
 * Shows the rear-right tyre's outer temperature from the newest game data, in the Telemetry
 * category, followed by a degree sign.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreOuterTemperatureRearRight : DoubleBehaviorBase
    {
        public TyreOuterTemperatureRearRight()
            : base("Telemetry",
                  "Tyre Outer Temperature Rear Right",
                  20,
                (data) => data.NewData.TyreTemperatureRearRightOuter,
                () => "°",
                true)
        {
        }
    }
}
