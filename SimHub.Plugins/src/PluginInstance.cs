using System;
using TaltaZa.PerfProfiler;

namespace SimHub.Plugins
{
    /**
     * Gives all the states objects associated to a the plugin instance, for kind of central state storage
     * as it is quite easy to have needs like can this plugin be used given the game running.
     */
    internal sealed class PluginInstance
    {
        /// <summary>
        /// The profiler entry is named from the plugin's runtime type with a "::DataUpdate" suffix,
        /// so two instances of one type share the same name.
        /// </summary>
        public PluginInstance(IPlugin instance) {
            Instance = instance;
            PerfHandle = new PerfEntryHandle(instance.GetType().ToString()+"::DataUpdate");
        }

        /**
         * Handle for profiler
         */
        public PerfEntryHandle PerfHandle { get; }

        /**
         * Actual plugin instance
         */
        public IPlugin Instance { get; set; }

        /**
         * Number of thrown exceptions
         */
        public int Errors{get; internal set;} = 0;

        /**
         * Last trown error
         */
        public DateTime LastError{get; internal set;} = DateTime.MinValue;

        /**
         * Number of chained thrown exceptions
         */
        public int ChainedErrors{ get; internal set; } = 0;
        /// <summary>
        /// Starts at zero like the error counters; these counters are only written from inside this
        /// assembly.
        /// </summary>
        public int SkippedFrames{ get; internal set; } = 0;
    }
}
