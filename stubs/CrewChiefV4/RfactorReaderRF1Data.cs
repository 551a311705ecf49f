// Stand-in for the rFactor 1 shared-memory types that CrewChiefV4 ships (outside assembly, no
// package): namespace rFactor1Data, the "$rFactorShared$" block that the rFactor 1 shared memory map
// plugin publishes, laid out as the plugin writes it (Pack 4, C longs are 32 bits).
using System.Runtime.InteropServices;

namespace rFactor1Data
{
    public class rFactor1Constants
    {
        public const string MM_FILE_NAME = "$rFactorShared$";
        public const int MAX_MAPPED_VEHICLES = 128;
    }

    /// <summary>gamePhase.</summary>
    public enum GamePhase
    {
        /// <summary>
        /// Only GreenFlag is named, though the game reports other phases (0 to 8). Those values
        /// still cast to this enum, just without a name.
        /// </summary>
        GreenFlag = 5
    }

    /// <summary>session: 0 test day, 1-4 practice, 5-8 qualifying, 9 warmup, 10-13 race.</summary>
    public enum GameSession
    {
        TestDay = 0,
        PracticeOne = 1,
        PracticeTwo = 2,
        PracticeThree = 3,
        PracticeFour = 4,
        QualifyOne = 5,
        QualifyTwo = 6,
        QualifyThree = 7,
        QualifyFour = 8,
        WarmUp = 9,
        RaceOne = 10,
        RaceTwo = 11,
        RaceThree = 12,
        RaceFour = 13
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rfVec3
    {
        public float x, y, z;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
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

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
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

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rfShared
    {
        // time
        public float deltaTime;
        public int lapNumber;
        public float lapStartET;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] vehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] trackName;
        // position and derivatives
        public rfVec3 pos;
        public rfVec3 localVel;
        public rfVec3 localAccel;
        // orientation and derivatives
        public rfVec3 oriX;
        public rfVec3 oriY;
        public rfVec3 oriZ;
        public rfVec3 localRot;
        public rfVec3 localRotAccel;
        public float speed;
        // vehicle status
        public int gear;
        public float engineRPM;
        public float engineWaterTemp;
        public float engineOilTemp;
        public float clutchRPM;
        // driver input
        public float unfilteredThrottle;
        public float unfilteredBrake;
        public float unfilteredSteering;
        public float unfilteredClutch;
        // misc
        public float steeringArmForce;
        // state and damage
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
        // wheels
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public rfWheel[] wheel;
        // scoring
        public int session;
        public float currentET;
        public float endET;
        public int maxLaps;
        public float lapDist;
        public int numVehicles;
        public byte gamePhase;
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
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor1Constants.MAX_MAPPED_VEHICLES)]
        public rfVehicleInfo[] vehicle;
    }
}
