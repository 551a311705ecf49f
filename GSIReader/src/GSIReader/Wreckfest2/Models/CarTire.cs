using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 13 bytes

    /// <summary>
    /// One tire: rotation in radians per second, unloaded radius in metres, suspension velocity
    /// in m/s and the surface under it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarTire
    {
        public float rps;                                           // 00..03

        public float radiusUnloaded;                                // 04..07

        public float suspensionVelocity;                            // 08..0B

        public SurfaceType surfaceType;                             // 0C
    }
}
