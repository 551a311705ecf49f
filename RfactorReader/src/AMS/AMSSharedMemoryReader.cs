using System;
using System.Runtime.InteropServices;
using CrewChiefV4.rFactor2_V2.sharedMemoryReaders;

namespace RfactorReader.AMS
{
    // Automobilista's shared memory: the "$rFactorShared$" block of the rFactor 1 shared memory map
    // plugin in its Automobilista build, which adds the DRS state to the rFactor 1 layout (Pack 4, C
    // longs are 32 bits).

    public enum rfSessionType
    {
        TESTDAY = 0,
        PRACTICE1 = 1,
        PRACTICE2 = 2,
        PRACTICE3 = 3,
        PRACTICE4 = 4,
        QUALIFY1 = 5,
        QUALIFY2 = 6,
        QUALIFY3 = 7,
        QUALIFY4 = 8,
        WARMUP = 9,
        RACE1 = 10,
        RACE2 = 11,
        RACE3 = 12,
        RACE4 = 13,
    }

    public enum rfSessionPhase : sbyte
    {
        GARAGE = 0,
        WARMUP = 1,
        GRIDWALK = 2,
        FORMATION = 3,
        COUNTDOWN = 4,
        GREEN = 5,
        FULL_COURSE_YELLOW = 6,
        STOPPED = 7,
        OVER = 8,
    }

    public enum rfDrsState
    {
        DRS_UNAVAIL = 0,
        DRS_AVAIL = 1,
        DRS_ACTIVE = 2,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rfVec3
    {
        public float x, y, z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rfWheel
    {
        public float rotation;
        public float suspensionDeflection;
        public float rideHeight;
        public float tireLoad;
        public float lateralForce;
        public float gripFract;
        public float brakeTemp;
        public float pressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] temperature;
        public float wear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] terrainName;
        public byte surfaceType;
        public byte flat;
        public byte detached;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rfVehicleInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] driverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] vehicleName;
        public short totalLaps;
        public sbyte sector;
        public sbyte finishStatus;
        public float lapDist;
        public float pathLateral;
        public float trackEdge;
        public float bestSector1;
        public float bestSector2;
        public float bestLapTime;
        public float lastSector1;
        public float lastSector2;
        public float lastLapTime;
        public float curSector1;
        public float curSector2;
        public short numPitstops;
        public short numPenalties;
        public byte isPlayer;
        public sbyte control;
        public byte inPits;
        public byte place;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] vehicleClass;
        public float timeBehindNext;
        public int lapsBehindNext;
        public float timeBehindLeader;
        public int lapsBehindLeader;
        public float lapStartET;
        public rfVec3 pos;
        public rfVec3 localVel;
        public rfVec3 localAccel;
        public rfVec3 oriX;
        public rfVec3 oriY;
        public rfVec3 oriZ;
        public rfVec3 localRot;
        public rfVec3 localRotAccel;
        public float speed;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct AMSShared
    {
        public float deltaTime;
        public int lapNumber;
        public float lapStartET;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] vehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] trackName;
        public rfVec3 pos;
        public rfVec3 localVel;
        public rfVec3 localAccel;
        public rfVec3 oriX;
        public rfVec3 oriY;
        public rfVec3 oriZ;
        public rfVec3 localRot;
        public rfVec3 localRotAccel;
        public float speed;
        public int gear;
        public float engineRPM;
        public float engineWaterTemp;
        public float engineOilTemp;
        public float clutchRPM;
        public float unfilteredThrottle;
        public float unfilteredBrake;
        public float unfilteredSteering;
        public float unfilteredClutch;
        public float steeringArmForce;
        public float fuel;
        public float engineMaxRPM;
        public byte scheduledStops;
        public byte overheating;
        public byte detached;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] dentSeverity;
        public float lastImpactET;
        public float lastImpactMagnitude;
        public rfVec3 lastImpactPos;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public rfWheel[] wheel;
        public int session;
        public float currentET;
        public float endET;
        public int maxLaps;
        public float lapDist;
        public int numVehicles;
        public sbyte gamePhase;
        public sbyte yellowFlagState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public sbyte[] sectorFlag;
        public byte startLight;
        public byte numRedLights;
        public byte inRealtime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] playerName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] plrFileName;
        public float ambientTemp;
        public float trackTemp;
        public rfVec3 wind;
        /// <summary>An rfDrsState value.</summary>
        public int drsState;
        public byte drsActive;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public rfVehicleInfo[] vehicle;
    }

    /// <summary>
    /// One sample with the player's vehicle entry picked out of it.
    /// </summary>
    public class WrapAMS
    {
        public AMSShared Data { get; set; }
        public rfVehicleInfo CurrentPlayer { get; set; }
    }

    /// <summary>
    /// Reads Automobilista's "$rFactorShared$" block; ReadGameData returns an AMSStructWrapper.
    /// </summary>
    public class AMSSharedMemoryReader : GameDataReader, IDisposable
    {
        public const string MM_FILE_NAME = "$rFactorShared$";

        private readonly MappedBuffer<AMSShared> buffer = new MappedBuffer<AMSShared>(MM_FILE_NAME);
        private bool initialised;

        public class AMSStructWrapper
        {
            public AMSShared data;
        }

        protected override bool InitialiseInternal()
        {
            lock (this)
            {
                initialised = initialised || buffer.Connect();
                return initialised;
            }
        }

        public override object ReadGameData(bool forSpotter)
        {
            lock (this)
            {
                if (!initialised && !InitialiseInternal())
                {
                    throw new GameDataReadException("Failed to initialise Automobilista shared memory");
                }
                return new AMSStructWrapper() { data = buffer.GetMappedData() };
            }
        }

        public override void Dispose()
        {
            lock (this)
            {
                buffer.Disconnect();
                initialised = false;
            }
        }
    }
}
