using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// The local boat: state (1 on the course), engine, motion in its own axes, lap timing in
    /// seconds and the latest impacts, of which the first impactCount are valid.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TelemetryIPCMessage : Initializable
    {
        public const int MaxImpacts = 32;

        public int state;

        public float rpm;
        public float maxRPM;
        public float maxN2RPM;
        public float throttle;

        /// <summary>Metres per second.</summary>
        public float speed;

        public Vec3IPC position;
        /// <summary>Degrees: x pitch, y heading, z roll.</summary>
        public Vec3IPC rotation;
        public Vec3IPC localVelocity;
        public Vec3IPC localAcceleration;

        public int lap;
        public float lapTime;
        public float lastLapTime;
        public float bestLapTime;
        public float normalizedDistance;

        public int impactCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxImpacts)]
        public ImpactIPC[] impacts;

        public void Initialize()
        {
            impacts = new ImpactIPC[MaxImpacts];
        }
    }
}
