using System.Runtime.InteropServices;

namespace LorvoTro.F12026.Packets
{
    /// <summary>
    /// Three bytes with no padding; compounds stay raw bytes and are cast to the tyre compound
    /// enums when read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
    public struct TyreStintHistoryData
    {
        public byte m_endLap; // Lap the tyre usage ends on
        public byte m_tyreActualCompound;       // Actual tyres used by this driver
        public byte m_tyreVisualCompound;       // Visual tyres used by this driver
    }
}
