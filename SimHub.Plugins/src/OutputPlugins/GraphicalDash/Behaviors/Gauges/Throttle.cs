/*
 * Gauge behavior in the Telemetry category that reports the throttle input from the latest
 * telemetry on a fixed 0 to 100 scale. It says it controls the gauge's value, minimum and maximum,
 * and its default value is 0.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Gauges
{
    public class Throttle : GaugeBehaviorBase<NoSettings>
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
            return "Throttle";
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
            // The value is returned as is, with no scaling or clamping, so a reading outside 0 to
            // 100 reaches the gauge unchanged.
            return data.NewData.Throttle;
        }
    }
}
