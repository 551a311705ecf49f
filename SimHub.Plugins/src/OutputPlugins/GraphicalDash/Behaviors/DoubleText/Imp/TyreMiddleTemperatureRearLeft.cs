/*
 * Shows the rear-left tyre's middle temperature from the newest game data, in the Telemetry
 * category, followed by a degree sign.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class TyreMiddleTemperatureRearLeft : DoubleBehaviorBase
    {
        public TyreMiddleTemperatureRearLeft()
            : base("Telemetry",
                  "Tyre Middle Temperature Rear Left",
                  20,
                (data) => data.NewData.TyreTemperatureRearLeftMiddle,
                () => "°",
                true)
        {
        }
    }
}
