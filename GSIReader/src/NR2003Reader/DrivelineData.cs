/*
 * Three packed floats holding engine RPM, power and engT: twelve bytes.
 */
using System.Runtime.InteropServices;

namespace NR2003Reader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DrivelineData
    {
        public float engRPM;
        public float engPower;
        public float engT;
    }
}
