/*
 * Driver inputs: four packed floats, then the gear as an int, twenty bytes in all.
 */
using System.Runtime.InteropServices;

namespace NR2003Reader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverInput
    {
        public float throttle;
        public float brake;
        public float clutch;
        public float steer;                                 // -1.0 to 1.0
        public int gear;
    }
}
