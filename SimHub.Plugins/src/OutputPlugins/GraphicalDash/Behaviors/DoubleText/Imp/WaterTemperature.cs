/*
 * Shows the water temperature from the newest game data, in the Telemetry category, followed by a
 * degree sign.
 */
using SimHub.Plugins;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class WaterTemperature : DoubleBehaviorBase
    {
        public WaterTemperature()
            : base("Telemetry",
                  "Water Temperature",
                  20,
                (data) => data.NewData.WaterTemperature,
                () => "°",
                true)
        {
        }
    }
}
