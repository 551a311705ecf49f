/*
 * Holds one public counter, UseCount, which starts at zero.
 */
using NCalc;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public class TelemetryEntry
    {
        public int UseCount;
    }
}
