/*
 * Managed mirror of the telemetry block that TrackmaniaReader copies out of shared memory with
 * Marshal.PtrToStructure. STelemetry nests the header, game, race, object, vehicle and device
 * sections, and their declaration order fixes their byte order. The fixed sizes in the MarshalAs
 * attributes fix every later offset. The reader copies exactly Marshal.SizeOf(STelemetry) bytes,
 * so adding, removing, reordering or resizing any field shifts all data after it.
 */
using System.Runtime.InteropServices;

namespace Trackmania.MMF
{

    /// <summary>
    /// Marshalled in declaration order, so Header is read from the first bytes of the mapping and
    /// Device from the last.
    /// </summary>
    public struct STelemetry
    {
        public SHeader Header;
        public SGameState Game;
        public SRaceState Race;
        public SObjectState Object;
        public SVehicleState Vehicle;
        public SDeviceState Device;
    }

    public struct SHeader
    {
        /// <summary>
        /// Fixed length of 0x20 elements; the marshaller always fills exactly this many, whatever
        /// the text holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x20)]
        public char[] Magic;

        public uint Version;
        public uint Size;
    }

    public struct SVehicleState
    {
        /// <summary>
        /// I1 makes this bool occupy a single byte; without it the default bool marshalling would
        /// use a wider slot and misalign every following field.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool InputIsBraking;

        public float InputGasPedal;
        public float InputSteer;
        public float InputVertical;
        public float InputHorizontal;
        public float InternalSimTime;
        public float SpeedometerMarkerPos;
        /// <summary>
        /// Read by TrackmaniaManager.GD_SpeedKmh, which GD_Gear in turn uses to pick its gear
        /// label.
        /// </summary>
        public float SpeedMeter;
        public float TurboGauge;
        public float GroundDist;

        [MarshalAs(UnmanagedType.I1)]
        public bool PlayerIsRacing;

        [MarshalAs(UnmanagedType.I1)]
        public bool IsReset;

        public float AirBrakeTemp;
        public float EngineDisplayedGear;
        public float EngineRpm;
        public float EngineTurboRatio;

        [MarshalAs(UnmanagedType.I1)]
        public bool EngineIsOn;

        [MarshalAs(UnmanagedType.I1)]
        public bool HasRewinded;

        [MarshalAs(UnmanagedType.I1)]
        public bool RewindIsForward;

        public float RewindPos;

        /// <summary>
        /// Only indices 0 to 3 are read by the manager, as one damper length per wheel for
        /// suspension velocity.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public float[] WheelsDamperLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public float[] WheelsDamperRel;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public float[] WheelsSlipCoef;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public float[] WheelsRotAngle;

        /// <summary>
        /// These bool arrays carry no I1 element type, so each element's size follows the
        /// marshaller's default for bool rather than the one-byte single fields above.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public bool[] WheelsIsGrounded;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public bool[] WheelsIsSliping;

        public float EngineRpmMax;

        /// <summary>
        /// Reserved block that keeps TurboPressure at its offset; it must keep this length even
        /// though nothing reads it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 252)]
        public float[] __future__;

        public float TurboPressure;
    }

    public struct SRaceState
    {
        public ERaceState State;
        public uint Time;
        public uint NbRespawns;
        public uint NbCheckpoints;

        /// <summary>
        /// The manager takes the maximum of all 125 entries as the lap time when a race finishes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 125)]
        public uint[] CheckpointTimes;

        public uint NbCheckpointsPerLap;
        public uint NbLaps;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x18)]
        public char[] __future__;
    }

    /// <summary>
    /// The manager counts a lap only on a Running to Finished change between two consecutive
    /// samples.
    /// </summary>
    public enum ERaceState
    {
        ERaceState_BeforeState = 0,
        ERaceState_Running = 1,
        ERaceState_Finished = 2,
    }

    public struct SObjectState
    {
        /// <summary>
        /// Milliseconds; the manager uses a change of this value to detect a new physics sample and
        /// as the time base for acceleration.
        /// </summary>
        public uint Timestamp;
        public uint DiscontinuityCount;
        /// <summary>
        /// Stored as w, x, y, z; the manager rotates Velocity by the conjugate of this quaternion.
        /// </summary>
        public Quat Rotation;
        public Vec3 Translation;
        public Vec3 Velocity;
        public uint LatestStableGroundContactTime;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x20)]
        public char[] __future__;
    }

    public struct Quat
    {
        public float w;
        public float x;
        public float y;
        public float z;
    }

    public struct Vec3
    {
        public float x;
        public float y;
        public float z;
    }

    public struct SGameState
    {
        /// <summary>
        /// Running and Paused both count as "in race" for the manager; other states reset its lap
        /// statistics.
        /// </summary>
        public EGameState State;

        /// <summary>
        /// These text fields are NUL-padded to their fixed length;
        /// TrackmaniaManager.getNameFromBytes strips the padding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] GameplayVariant;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] MapId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public char[] MapName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] __future__;
    }

    public enum EGameState
    {
        EState_Starting = 0,
        EState_Menus = 1,
        EState_Running = 2,
        EState_Paused = 3,
    }

    public struct SDeviceState
    {
        /// <summary>
        /// Treated as radians by the manager, which maps x to yaw, y to pitch and z to roll.
        /// </summary>
        public Vec3 Euler;
        public float CenteredYaw;
        public float CenteredAltitude;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] __future__;
    }
}
