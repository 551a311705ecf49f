/*
 * Shows the throttle value cut to an integer, e.g. 87.6 becomes 87, followed by a percent sign.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class Throttle : DoubleBehaviorBase
    {
        public Throttle()
            : base("Telemetry",
                  "Throttle",
                  0,
                (data) => (int)data.NewData.Throttle,
                () => "%")
        {
        }
    }
}
