/*
 * Per-session vehicle constants for export: engine RPM limits and output, per-wheel suspension
 * travel limits, a position and a vehicle type name. CharSet.Unicode makes the 255-character name
 * buffer 510 bytes, holding up to 254 characters plus terminator, after 48 bytes of numbers: 558
 * bytes in all.
 */
using System;
using System.Runtime.InteropServices;


namespace SimHubDrift21TelemetryPlugin.TelemetryExport
{
    // Static per-session data
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RaceConfigExport
    {
        // Engine Parameters
        public int EngineMaxRpm;
        public int EngineRedRpm;
        public int EngineIdleRpm;
        public float EngineMaxPower;
        public float EngineMaxTorque;

        // Suspension Config (replacing Wheels)
        public float SuspensionMaxTravel_FrontLeft;
        public float SuspensionMaxTravel_FrontRight;
        public float SuspensionMaxTravel_BackLeft;
        public float SuspensionMaxTravel_BackRight;

        // Vehicle Dimensions/Location
        public float ActorPosition_X;
        public float ActorPosition_Y;
        public float ActorPosition_Z;

        // Vehicle Type
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string VehicleTypeName;
    }
}
