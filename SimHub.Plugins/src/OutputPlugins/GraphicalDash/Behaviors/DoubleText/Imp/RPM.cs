/*
 * Shows engine revs in the Telemetry category, cut to an integer, e.g. 6543.9 becomes 6543, with
 * the unit RPM.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class RPM : DoubleBehaviorBase
    {
        public RPM()
            : base("Telemetry",
                  "RPM",
                  0,
                (data) => (int)data.NewData.Rpms,
                () => { return "RPM"; })
        {
        }
    }
}
