using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 3 bytes

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarAssists
    {
        /// <summary>
        /// Pack = 1 keeps the three fields at offsets 0, 1 and 2 with no padding.
        /// </summary>
        public AssistFlags flags;                                   // 00

        public AssistLevel levelAbs;                                // 01

        public AssistLevel levelTcs;                                // 02
    }
}
