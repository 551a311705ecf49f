using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 16 bytes

    /// <summary>
    /// Driver pedals from 0 to 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarInput
    {
        /// <summary>
        /// Pack = 1 keeps the four floats contiguous. Reordering the fields changes which bytes
        /// each one reads.
        /// </summary>
        public float throttle;                                      // 00..03

        public float brake;                                         // 04..07

        public float clutch;                                        // 08..0B

        public float handbrake;                                     // 0C..0F
    }
}
