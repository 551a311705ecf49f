using System;
using System.Runtime.InteropServices;

using System.Linq;

namespace GSIReader.Wreckfest2.Models
{
    // 213 bytes
    /// <summary>
    /// Contains information about a participant.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantInfo
    {
        /// <summary>
        /// Car id. null-terminated byte string.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.CAR_ID_LENGTH_MAX
        )]
        public byte[] carId;                       // 00..3F

        /// <summary>
        /// Car name. null-terminated byte string.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.CAR_NAME_LENGTH_MAX
        )]
        public byte[] carName;                     // 40..9F

        /// <summary>
        /// Player name. null-terminated byte string.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.PLAYER_NAME_LENGTH_MAX,
            ArraySubType = UnmanagedType.U1
        )]
        public byte[] playerName;                  // A0..B7

        /// <summary>
        /// Index of this participant. Starts from zero.
        /// </summary>
        public byte participantIndex;              // B8

        /// <summary>
        /// Elapsed race time at this participant's last reported normal track status.
        /// </summary>
        public int lastNormalTrackStatusTime;      // B9..BC

        /// <summary>
        /// Elapsed race time at this participant's last reported collision.
        /// </summary>
        public int lastCollisionTime;              // BD..C0

        /// <summary>
        /// Elapsed race time at this participant's last reported reset.
        /// </summary>
        public int lastResetTime;                  // C1..C4
        /// <summary>
        /// Offsets in the trailing comments assume Pack = 1; the int fields at B9 are unaligned.
        /// Reserved bytes bring the total to 213 (0xD5).
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 16,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;     // C5..D4
    }
}
