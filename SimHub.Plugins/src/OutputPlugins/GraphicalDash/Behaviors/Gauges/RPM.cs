/*
 * Gauge behavior in the Telemetry category that drives a 0 to 100 gauge from the engine speed. It
 * says it controls the gauge's value, minimum and maximum, and its default value is 0.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Gauges
{
    public class RPM : GaugeBehaviorBase<NoSettings>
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
            return "RPMs";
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
            // The displayed RPM percentage is used rather than raw RPM, so the fixed 0 to 100
            // bounds do not depend on any per-car RPM range.
            return data.NewData.CarSettings_CurrentDisplayedRPMPercent;
        }
    }
}
