/*
 * Gauge behavior in the Telemetry category that shows how far along the lap the car is on a fixed
 * 0 to 100 scale. It says it controls the gauge's value, minimum and maximum.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Gauges
{
    public class LapPercentage : GaugeBehaviorBase<NoSettings>
    {
        public override bool ControlsMaximum()
        {
            return true;
        }

        public override bool ControlsMinimum()
        {
            return true;
        }

        public override bool ControlsValue()
        {
            return true;
        }

        public override string GetBehaviorCategory()
        {
            return "Telemetry";
        }

        public override string GetBehaviorName()
        {
            return "Lap percentage";
        }

        public override double GetDefaultValue()
        {
            return 0;
        }

        public override double GetMaximum()
        {
            return 100;
        }

        public override double GetMinimum()
        {
            return 0;
        }

        protected override double GetValue(GameData data)
        {
            // The track position is multiplied by 100 to match the scale. For example, a position
            // of 0.25 becomes 25.
            return data.NewData.TrackPositionPercent * 100;
        }
    }
}
