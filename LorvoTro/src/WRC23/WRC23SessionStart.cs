/*
 * Packed session-start record: the header, the shift-light range, gear indices, engine limits,
 * stage length, then the vehicle and location ids.
 */
using System.Runtime.InteropServices;

namespace LorvoTro.WRC23
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.None, Pack = 1)]
    public struct WRC23SessionStart
    {
        public WRC23Header header; // 17 (14 used)

        // physics session start but without unused fields
        public float shiftlights_rpm_start; // 4
        public float shiftlights_rpm_end; // 4

        /// <summary>
        /// These three single bytes sit unpadded between floats because of Pack = 1.
        /// </summary>
        public byte vehicle_gear_index_neutral; // 1
        public byte vehicle_gear_index_reverse; // 1
        public byte vehicle_gear_maximum; // 1

        public float vehicle_engine_rpm_max; // 4
        public float vehicle_engine_rpm_idle; // 4

        // stage
        public double stage_length;

        //vehicle
        public ushort vehicle_id;
        /// <summary>
        /// Each of these ids is a two-byte unsigned value.
        /// </summary>
        public ushort vehicle_class_id;
        public ushort vehicle_manufacturer_id;

        // location
        public ushort location_id;
        public ushort route_id;
    }
}
