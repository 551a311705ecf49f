using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LorvoTro.F12026.Packets
{
    /// <summary>
    /// Sequential with Pack = 1, so fields sit back to back with no padding; changing any field
    /// width moves everything after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
    public struct ParticipantData
    {
        public byte m_aiControlled;            // Whether the vehicle is AI (1) or Human (0) controlled
        public byte m_driverId;                    // Driver id - see appendix, 255 if network human
        public byte m_networkId;                   // Network id – unique identifier for network players
        public byte m_teamId;                      // Team id - see appendix
        public byte m_myTeam;                  // My team flag – 1 = My Team, 0 = otherwise
        public byte m_raceNumber;              // Race number of the car
        public byte m_nationality;             // Nationality of the driver

        /// <summary>
        /// Fixed 32 bytes; decode as UTF-8 up to the first zero byte, and a name filling all 32 has
        /// no terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] m_name;                  // UTF-8 nul-terminated max length of 32 characters
        public byte m_yourTelemetry;           // The player's UDP setting, 0 = restricted, 1 = public
        public byte m_showOnlineNames;         // The player's show online names setting, 0 = off, 1 = on
        public ushort m_techLevel;        // F1 world ranking – only filled in for human player
        public byte m_platform;          // 1 = Steam, 3 = PlayStation, 4 = Xbox, 6 = Origin, 255 = unknown
        public byte m_numColours;              // Number of colours the car can have


        /// <summary>
        /// Always 4 slots on the wire; only the first m_numColours are meaningful.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public LiveryColour[] m_liveryColours;   // List of all the liveries available on this car
    }
}
