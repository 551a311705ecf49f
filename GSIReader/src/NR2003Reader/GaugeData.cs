using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// Three packed floats, 12 bytes. Field order fixes the offset of each value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GaugeData
    {
        public float waterTemp;
        public float oilTemp;
        public float oilPress;
    }
}
