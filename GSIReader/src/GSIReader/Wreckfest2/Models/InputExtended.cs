using System.Runtime.InteropServices;
namespace GSIReader.Wreckfest2.Models
{
    // 20 bytes

    /// <summary>
    /// Contains car's feedback to the ffb wheel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InputExtended
    {
        /// <summary>
        /// Flags for ffb.
        /// </summary>
        public InputFlags flags;                                    // 00

        /// <summary>
        /// Force feedback amount.
        /// </summary>
        public float ffbForce;                                      // 01..04

        /// <summary>
        /// Reserved for future versions. Using this isn’t recommended, and if you do you’re likely to
        /// break backwards compatibility.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 15,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;                                     // 05..13
    }
}
