/*
 * Shows the race position from the newest game data in the Telemetry category, with no unit
 * function supplied.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class RacePosition : DoubleBehaviorBase
    {
        public RacePosition()
            : base("Telemetry",
                  "Race Position",
                  0,
                (data) => data.NewData.Position)
        {
        }
    }
}
