using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// This header is read first, and its sizes and order must match the writer exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SampleHeader
    {
        // Header fields must match Lua exactly
        public uint sequence;
        public uint tick;
        public int step;
        public double time;
    }
}
