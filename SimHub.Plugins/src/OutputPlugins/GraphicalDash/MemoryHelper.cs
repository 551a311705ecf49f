using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Frees what a closed dash window left behind.
    /// </summary>
    internal static class MemoryHelper
    {
        public static void MinimizeMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
