using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 29 bytes

    /// <summary>
    /// Engine state; temperatures in kelvin, oil pressure in kilopascal, torque in newton metres.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarEngine
    {
        public EngineFlags flags;                                   // 00

        public float rpm;                                           // 01..04

        public float rpmMax;                                        // 05..08

        public float rpmRedline;                                    // 09..0C

        public float torque;                                        // 0D..10

        public float tempBlock;                                     // 11..14

        public float tempWater;                                     // 15..18

        public float pressureOil;                                   // 19..1C
    }
}
