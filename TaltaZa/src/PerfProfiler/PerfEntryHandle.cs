using System;

namespace TaltaZa.PerfProfiler
{
    /// <summary>
    /// Names one measured section of the profiler (for example a plugin's DataUpdate) and keeps
    /// its last duration.
    /// </summary>
    public sealed class PerfEntryHandle
    {
        public PerfEntryHandle(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public TimeSpan LastDuration { get; set; }
    }
}
