/*
 * Packed per-wheel record: an index, five suspension floats, an int surface code and three
 * friction and slip floats.
 */
using System.Runtime.InteropServices;

namespace GSIReader.eXpanSIM
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct TelemetryWheelState
    {
        public int wheelIndex;
        public float suspension_Distance;
        public float suspension_Offset;
        public float suspension_Stiffness;
        public float suspension_Damping;
        public float suspension_Tolerance;
        public int contact_surfaceType;
        public float contact_Friction;
        public float forceSlip_Ratio;
        public float forceSlip_Velocity;

        /// <summary>
        /// Under CharSet.Ansi each char marshals as one byte, so this adds 100 bytes after the 40
        /// bytes of fields, 140 in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        private char[] Padding;
    };
}
