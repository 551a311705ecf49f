using System.Runtime.InteropServices;
namespace GSIReader.Wreckfest2.Models
{
    // 4 bytes

    /// <summary>
    /// Essential info for participants motion packet. Copy of <see cref="CarMotionVelocity"/> for those parts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionVelocityEssential
    {
        /// <summary>
        /// Forward/backwards speed (negative is backwards).
        /// </summary>
        public float velocityMagnitude;                             // 00..03
    }
}
