using System.Runtime.InteropServices;
namespace GSIReader.Wreckfest2.Models
{
    // 208 bytes

    /// <summary>
    /// Describes the entire session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Session
    {
        /// <summary>
        /// null-terminated Track ID.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.TRACK_ID_LENGTH_MAX
        )]
        public byte[] trackId;                                      // 00..3F

        /// <summary>
        /// null-terminated track name.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.TRACK_NAME_LENGTH_MAX
        )]
        public byte[] trackName;                                    // 40..9F

        /// <summary>
        /// Fields from here lack summaries; the offset comments show the layout has no padding,
        /// ending at 0xCF for 208 bytes.
        /// </summary>
        public float trackLength;                                   // A0..A3

        /// <summary>
        /// Laps in total.
        /// </summary>
        public short laps;                                          // A4..A5
        /// <summary>
        /// Two-byte signed value following laps at A6.
        /// </summary>
        public short eventLength;                                   // A6..A7

        /// <summary>
        /// Max number of entrants in this event.
        /// </summary>
        public byte gridSize;                                       // A8
        /// <summary>
        /// Sits right after gridSize; changing its type would move every later offset.
        /// </summary>
        public byte gridSizeRemaining;                              // A9
        public byte sectorCount;                                    // AA
        /// <summary>
        /// The sector floats start at the odd offset AB, which only holds because of Pack = 1.
        /// </summary>
        public float sectorFract1;                                  // AB..AE
        public float sectorFract2;                                  // AF..B2
        /// <summary>
        /// Enum fields are one byte each because their underlying type is byte.
        /// </summary>
        public GameMode gameMode;                                   // B3
        public DamageMode damageMode;                               // B4
        public SessionStatus status;                                // B5

        /// <summary>
        /// Reserved for future versions. Using this isn’t recommended, and if you do you’re likely to
        /// break backwards compatibility.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 26,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;                                     // B6..CF
    }
}
