/*
 * One wheel's record as laid out in shared memory, packed to one byte: pressure, three inline
 * tread temperatures, core temperature, wet rate.
 */
using System.Runtime.InteropServices;

namespace GRallyReader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InfoWheel
    {
        public float mPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mTreadTemperature;
        public float mCoreTemperature;
        public float mWetRate;
    };
}
