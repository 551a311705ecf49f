using System.Runtime.InteropServices;

namespace SimHubDrift21TelemetryPlugin.TelemetryExport
{
    /// <summary>
    /// The whole block the in-game exporter keeps in its shared memory: a running flag, the
    /// per-session configuration, the live physics, the drift scoring and the driver inputs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct Drift21Telemetry
    {
        /// <summary>
        /// Set by the exporter while a session is loaded.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool Running;

        public RaceConfigExport RaceConfig;
        public RaceTelemetry RaceTelemetry;
        public DriftInfos DriftInfos;
        public VehicleInfos VehicleInfos;
    }

    /// <summary>
    /// Drift scoring block of the exporter; the reader reads none of it yet.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriftInfos
    {
    }

    /// <summary>
    /// Driver inputs and state; pedals are fractions from 0 to 1, Time is the lap time in seconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VehicleInfos
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool IsEngineRunning;
        [MarshalAs(UnmanagedType.U1)]
        public bool Paused;

        public float Time;
        public float Throttle;
        public float Brake;
        public float Cluth;
        public float Handbrake;
    }
}
