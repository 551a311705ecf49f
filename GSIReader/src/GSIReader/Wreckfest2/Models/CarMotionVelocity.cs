using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 28 bytes

    /// <summary>
    /// Velocity in m/s and acceleration in m/s², both in the car's local axes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionVelocity
    {
        public float velocityMagnitude;                             // 00..03

        public float velocityLocalX;                                // 04..07
        public float velocityLocalY;                                // 08..0B
        public float velocityLocalZ;                                // 0C..0F

        public float accelerationLocalX;                            // 10..13
        public float accelerationLocalY;                            // 14..17
        public float accelerationLocalZ;                            // 18..1B
    }
}
