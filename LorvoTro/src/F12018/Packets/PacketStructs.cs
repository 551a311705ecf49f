using System.Runtime.InteropServices;

namespace LorvoTro.F12018.Packets
{
    // Wire layout of the 2018 format: the order and sizes of the game's UDP specification for that
    // year, Pack = 1, little-endian; the readers convert each datagram with
    // PacketUtilities.ConvertToPacket.

    public enum PacketType : byte
    {
        /// <summary>
        /// This matches PacketHeader.m_packetId and picks the struct a datagram is read as; 6, for
        /// example, is PacketCarTelemetryData.
        /// </summary>
        Motion = 0,
        Session = 1,
        LapData = 2,
        Event = 3,
        Participants = 4,
        CarSetups = 5,
        CarTelemetry = 6,
        CarStatus = 7,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader
    {
        /// <summary>
        /// The header is 21 bytes with Pack = 1, and every packet struct starts with it, so each
        /// body begins at byte 21.
        /// </summary>
        public ushort m_packetFormat;
        public byte m_packetVersion;
        public byte m_packetId; // PacketType
        public ulong m_sessionUID;
        public float m_sessionTime;
        public uint m_frameIdentifier;
        /// <summary>
        /// This indexes the 20-element car arrays of every packet, 0..19.
        /// </summary>
        public byte m_playerCarIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionData
    {
        /// <summary>
        /// Each car takes 60 bytes: six floats, six shorts and six floats.
        /// </summary>
        public float m_worldPositionX;
        public float m_worldPositionY;
        public float m_worldPositionZ;
        public float m_worldVelocityX;
        public float m_worldVelocityY;
        public float m_worldVelocityZ;
        /// <summary>
        /// Divide by 32767 for a unit component: 32767 is 1.0 and -16384 is about -0.5.
        /// </summary>
        public short m_worldForwardDirX; // normalised, /32767
        public short m_worldForwardDirY;
        public short m_worldForwardDirZ;
        public short m_worldRightDirX;
        public short m_worldRightDirY;
        public short m_worldRightDirZ;
        public float m_gForceLateral;
        public float m_gForceLongitudinal;
        public float m_gForceVertical;
        public float m_yaw; // radians
        public float m_pitch;
        public float m_roll;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketMotionData
    {
        public PacketHeader m_header;
        /// <summary>
        /// 20 cars at 60 bytes make 1200. With the header, the five wheel arrays (80) and the ten
        /// floats (40), the packet is 1341 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public CarMotionData[] m_carMotionData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_suspensionPosition; // RL, RR, FL, FR
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_suspensionVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_suspensionAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_wheelSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_wheelSlip;
        public float m_localVelocityX;
        public float m_localVelocityY;
        public float m_localVelocityZ;
        public float m_angularVelocityX;
        public float m_angularVelocityY;
        public float m_angularVelocityZ;
        public float m_angularAccelerationX;
        public float m_angularAccelerationY;
        public float m_angularAccelerationZ;
        public float m_frontWheelsAngle;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MarshalZone
    {
        /// <summary>
        /// Each zone is 5 bytes, so the 21 zones take 105.
        /// </summary>
        public float m_zoneStart; // fraction (0..1) of the way through the lap
        public sbyte m_zoneFlag;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketSessionData
    {
        public PacketHeader m_header;
        public byte m_weather;
        /// <summary>
        /// These are signed so temperatures below zero fit.
        /// </summary>
        public sbyte m_trackTemperature; // celsius
        public sbyte m_airTemperature;
        public byte m_totalLaps;
        public ushort m_trackLength; // metres
        public byte m_sessionType;
        /// <summary>
        /// Signed so that -1 fits.
        /// </summary>
        public sbyte m_trackId; // -1 for unknown
        public byte m_era;
        public ushort m_sessionTimeLeft; // seconds
        public ushort m_sessionDuration;
        public byte m_pitSpeedLimit;
        public byte m_gamePaused;
        public byte m_isSpectating;
        public byte m_spectatorCarIndex;
        public byte m_sliProNativeSupport;
        /// <summary>
        /// Only this many of the 21 zones are filled.
        /// </summary>
        public byte m_numMarshalZones;
        /// <summary>
        /// The whole packet is 147 bytes: 21 header + 19 before the zones + 105 + 2.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public MarshalZone[] m_marshalZones;
        public byte m_safetyCarStatus;
        public byte m_networkGame;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapData
    {
        /// <summary>
        /// Each car is 41 bytes (eight floats and nine bytes); 20 cars and the header make 841.
        /// PacketCarSetupData has the same length, so only m_packetId tells the two apart.
        /// </summary>
        public float m_lastLapTime; // seconds
        public float m_currentLapTime;
        public float m_bestLapTime;
        public float m_sector1Time;
        public float m_sector2Time;
        public float m_lapDistance; // metres, can be negative before the line
        public float m_totalDistance;
        public float m_safetyCarDelta;
        public byte m_carPosition;
        public byte m_currentLapNum;
        public byte m_pitStatus;
        public byte m_sector; // 0 = sector1, 1 = sector2, 2 = sector3
        public byte m_currentLapInvalid;
        public byte m_penalties;
        public byte m_gridPosition;
        public byte m_driverStatus;
        public byte m_resultStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketLapData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public LapData[] m_lapData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketEventData
    {
        public PacketHeader m_header;
        /// <summary>
        /// The event packet is 25 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_eventStringCode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantData
    {
        public byte m_aiControlled;
        public byte m_driverId; // 255 if network human
        public byte m_teamId;
        public byte m_raceNumber;
        public byte m_nationality;
        /// <summary>
        /// With the default Ansi char set each char marshals as one byte, so the name takes 48
        /// bytes and an entry 53. 20 entries, the count byte and the header make 1082.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public char[] m_name; // UTF-8, nul-terminated
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsData
    {
        public PacketHeader m_header;
        public byte m_numActiveCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public ParticipantData[] m_participants;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarSetupData
    {
        /// <summary>
        /// Each car is 41 bytes; 20 cars and the header make 841, the same as PacketLapData.
        /// </summary>
        public byte m_frontWing;
        public byte m_rearWing;
        public byte m_onThrottle;
        public byte m_offThrottle;
        public float m_frontCamber;
        public float m_rearCamber;
        public float m_frontToe;
        public float m_rearToe;
        public byte m_frontSuspension;
        public byte m_rearSuspension;
        public byte m_frontAntiRollBar;
        public byte m_rearAntiRollBar;
        public byte m_frontSuspensionHeight;
        public byte m_rearSuspensionHeight;
        public byte m_brakePressure;
        public byte m_brakeBias; // percent
        public float m_frontTyrePressure;
        public float m_rearTyrePressure;
        public byte m_ballast;
        public float m_fuelLoad;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarSetupData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public CarSetupData[] m_carSetups;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarTelemetryData
    {
        /// <summary>
        /// Each car is 53 bytes; 20 cars, the header and m_buttonStatus make 1085.
        /// </summary>
        public ushort m_speed; // km/h
        /// <summary>
        /// Pedals are 0..100 bytes in this format.
        /// </summary>
        public byte m_throttle; // 0..100
        public sbyte m_steer;
        public byte m_brake;
        public byte m_clutch;
        /// <summary>
        /// This is signed: -1 is reverse and 0 neutral, unlike the Codemasters F1 gearing where 0
        /// is reverse and 1 neutral.
        /// </summary>
        public sbyte m_gear; // -1 = R, 0 = N
        public ushort m_engineRPM;
        public byte m_drs;
        public byte m_revLightsPercent;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] m_brakesTemperature; // RL, RR, FL, FR
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] m_tyresSurfaceTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] m_tyresInnerTemperature;
        public ushort m_engineTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_tyresPressure; // PSI
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarTelemetryData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public CarTelemetryData[] m_carTelemetryData;
        public uint m_buttonStatus; // bit flags
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarStatusData
    {
        /// <summary>
        /// Each car is 52 bytes; 20 cars and the header make 1061.
        /// </summary>
        public byte m_tractionControl;
        public byte m_antiLockBrakes;
        public byte m_fuelMix;
        public byte m_frontBrakeBias;
        public byte m_pitLimiterStatus;
        public float m_fuelInTank;
        public float m_fuelCapacity;
        public ushort m_maxRPM;
        public ushort m_idleRPM;
        public byte m_maxGears;
        public byte m_drsAllowed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresWear; // percent
        /// <summary>
        /// This is read as TyreCompoundModern only when m_era is modern.
        /// </summary>
        public byte m_tyreCompound;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresDamage;
        public byte m_frontLeftWingDamage;
        public byte m_frontRightWingDamage;
        public byte m_rearWingDamage;
        public byte m_engineDamage;
        public byte m_gearBoxDamage;
        public byte m_exhaustDamage;
        /// <summary>
        /// Signed so that -1 fits.
        /// </summary>
        public sbyte m_vehicleFiaFlags; // -1 invalid, 0 none, 1 green, 2 blue, 3 yellow
        public float m_ersStoreEnergy; // Joules
        public byte m_ersDeployMode;
        public float m_ersHarvestedThisLapMGUK;
        public float m_ersHarvestedThisLapMGUH;
        public float m_ersDeployedThisLap;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarStatusData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public CarStatusData[] m_carStatusData;
    }

    /// <summary>
    /// PacketSessionData.m_era.
    /// </summary>
    public enum Era : byte
    {
        modern = 0,
        classic = 1,
    }

    /// <summary>
    /// CarStatusData.m_tyreCompound in the modern era.
    /// </summary>
    public enum TyreCompoundModern : byte
    {
        F1_Modern_HyperSoft_Green = 0,
        F1_Modern_UltraSoft_Purple = 1,
        F1_Modern_SuperSoft_Red = 2,
        F1_Modern_Soft_Yellow = 3,
        F1_Modern_Medium_White = 4,
        F1_Modern_Hard_Blue = 5,
        F1_Modern_SuperHard_Orange = 6,
        F1_Modern_Intermediate_Green = 7,
        F1_Modern_Wet_Blue = 8,
    }
}
