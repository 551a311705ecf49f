using System;
using System.Runtime.InteropServices;

namespace LorvoTro.F12026.Packets
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
    public struct PacketTyreSetsData
    {
        public PacketHeader m_header; // Header

        public byte m_carIdx;               // Index of the car this data relates to

        /// <summary>
        /// Fixed at 20 sets, 13 dry followed by 7 wet, so the wet sets start at index 13.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public TyreSetData[] m_tyreSetData;    // 13 (dry) + 7 (wet)

        /// <summary>
        /// Check for 255 before indexing m_tyreSetData, since 255 is outside the 20-entry array.
        /// </summary>
        public byte m_fittedIdx;            // Index into array of fitted tyre (255 means not fitted)
    }
}
