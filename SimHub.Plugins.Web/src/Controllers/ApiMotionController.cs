/*
 * Exposes one aggregated motion output to the web API through read-only properties that read the
 * wrapped output on every access, so they show its current state rather than a snapshot.
 */
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Web.Controllers
{
    public class ApiMotionController
    {
        public ApiMotionController(AggregatedOutput AggregatedOutput)
        {
            this.aggregatedOutput = AggregatedOutput;
        }

        private AggregatedOutput aggregatedOutput;

        public bool IsEnabled => aggregatedOutput.IsEnabled;

        public string TypeName => aggregatedOutput.Output.TypeName;

        public string DisplayName => aggregatedOutput.Output.DisplayName;

        /// <summary>
        /// Null when the output reports no reserved ports; otherwise each read copies them into a
        /// new list.
        /// </summary>
        public List<string> SerialPorts => aggregatedOutput.Output.GetReservedSerialPorts()?.ToList();
    }
}
