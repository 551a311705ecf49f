using System;
using System.Runtime.InteropServices;

namespace F4SharedMem
{
    /// <summary>
    /// One frame of the simulator's exported flight state, put together by Reader from its shared
    /// memory areas; angles in radians. DeltaSeconds and ElapsedMs are stamped by the reader that
    /// took the frame.
    /// </summary>
    public class FlightData
    {
        public float pitch;
        public float roll;
        public float yaw;

        /// <summary>
        /// Type number of the flown aircraft.
        /// </summary>
        public short vehicleACD;

        public IntellivibeData IntellivibeData;

        public double DeltaSeconds;
        public double ElapsedMs;
    }

    /// <summary>
    /// Leading block of the primary area ("FalconSharedMemoryArea"): position, velocity, the
    /// three flow angles and the attitude, in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FlightDataPrimary
    {
        public float x;
        public float y;
        public float z;
        public float xDot;
        public float yDot;
        public float zDot;
        public float alpha;
        public float beta;
        public float gamma;
        public float pitch;
        public float roll;
        public float yaw;
    }

    /// <summary>
    /// Leading block of the second area ("FalconSharedMemoryArea2") up to the aircraft type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FlightDataSecondary
    {
        public float nozzlePos2;
        public float rpm2;
        public float ftit2;
        public float oilPressure2;
        public int currentTime;
        public short vehicleACD;
    }

    /// <summary>
    /// Leading block of the vibration area ("FalconIntellivibeSharedMemoryArea") up to the pause
    /// flag: weapon release counters, then the flight state flags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IntellivibeData
    {
        public byte AAMissileFired;
        public byte AGMissileFired;
        public byte BombDropped;
        public byte FlareDropped;
        public byte ChaffDropped;
        public int BulletsFired;
        public int CollisionCounter;
        [MarshalAs(UnmanagedType.U1)]
        public bool IsFiringGun;
        [MarshalAs(UnmanagedType.U1)]
        public bool IsEndFlight;
        [MarshalAs(UnmanagedType.U1)]
        public bool IsEjecting;
        [MarshalAs(UnmanagedType.U1)]
        public bool In3D;
        [MarshalAs(UnmanagedType.U1)]
        public bool IsPaused;
    }
}
