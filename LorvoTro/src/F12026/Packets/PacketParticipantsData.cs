using System.Runtime.InteropServices;

namespace LorvoTro.F12026.Packets
{
    /// <summary>
    /// Field order and Pack = 1 must match the wire layout byte for byte; reordering or adding
    /// fields shifts every later value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
    public struct PacketParticipantsData
    {
        public PacketHeader m_header;     // Header
        public byte m_numActiveCars; // Number of active cars in the data – should match number of cars on HUD

        /// <summary>
        /// Always 24 entries regardless of m_numActiveCars; only the first m_numActiveCars hold
        /// live cars.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public ParticipantData[] m_participants;    // Number of cars
    }
}
