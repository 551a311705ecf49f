/*
 * Gauge behavior in the Telemetry category that reports the fuel percentage from the latest
 * telemetry on a fixed 0 to 100 scale. It says it controls the gauge's value, minimum and maximum,
 * and its default value is 0.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Gauges
{
    public class FuelPercent : GaugeBehaviorBase<NoSettings>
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
            return "Fuel percent";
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
            // The percentage is passed straight through, with no clamping, so it fits the scale
            // only while it stays within 0 to 100.
            return data.NewData.FuelPercent;
        }
    }
}
