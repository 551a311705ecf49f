using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 28 bytes

    /// <summary>
    /// World position in metres and orientation as a unit quaternion.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionOrientation
    {
        public float positionX;                                     // 00..03
        public float positionY;                                     // 04..07
        public float positionZ;                                     // 08..0B

        public float orientationQuaternionX;                        // 0C..0F
        public float orientationQuaternionY;                        // 10..13
        public float orientationQuaternionZ;                        // 14..17
        public float orientationQuaternionW;                        // 18..1B
    }
}
