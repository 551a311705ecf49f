/*
 * Packed session event: the header, then elapsed stage time and distance.
 */
using System.Runtime.InteropServices;

namespace LorvoTro.WRC23
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.None, Pack = 1)]
    public struct WRC23SessionEvent
    {
        public WRC23Header header; // 17 bytes (14 used)

        // event
        public float stage_current_time; // 4 bytes
        /// <summary>
        /// With Pack = 1, this double follows the 4-byte float without padding.
        /// </summary>
        public double stage_current_distance; // 8 bytes
    }
}
