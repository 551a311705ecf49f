using System.Runtime.InteropServices;

namespace LorvoTro.F12020.Packets
{
    // Wire layout of the 2020 format: the order and sizes of the game's UDP specification for that
    // year, Pack = 1, little-endian; the readers convert each datagram with
    // PacketUtilities.ConvertToPacket.

    public enum PacketType : byte
    {
        /// <summary>
        /// These numbers are the values the header carries in m_packetId, so the wire fixes them. A
        /// renumbered member would pair a datagram with the wrong struct.
        /// </summary>
        Motion = 0,
        Session = 1,
        LapData = 2,
        Event = 3,
        Participants = 4,
        CarSetups = 5,
        CarTelemetry = 6,
        CarStatus = 7,
        FinalClassification = 8,
        LobbyInfo = 9,
    }

    /// <summary>
    /// Bits of the button status the game reports (one name per bit, listed when held).
    /// </summary>
    [System.Flags]
    public enum Buttons : uint
    {
        /// <summary>
        /// One bit per button, so several can be held at once. For example, 0x00000201 reads as
        /// CrossOrA | L1OrLB.
        /// </summary>
        CrossOrA = 0x00000001,
        TriangleOrY = 0x00000002,
        CircleOrB = 0x00000004,
        SquareOrX = 0x00000008,
        DpadLeft = 0x00000010,
        DpadRight = 0x00000020,
        DpadUp = 0x00000040,
        DpadDown = 0x00000080,
        OptionsOrMenu = 0x00000100,
        L1OrLB = 0x00000200,
        R1OrRB = 0x00000400,
        L2OrLT = 0x00000800,
        R2OrRT = 0x00001000,
        LeftStickClick = 0x00002000,
        RightStickClick = 0x00004000,
    }

    /// <summary>
    /// Under Pack = 1 the header is exactly 24 bytes: m_packetId sits at offset 5 and m_sessionUID
    /// at offset 6. Every packet struct starts with it, so any change here shifts every field of
    /// every packet.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader
    {
        public ushort m_packetFormat;
        public byte m_gameMajorVersion;
        public byte m_gameMinorVersion;
        public byte m_packetVersion;
        public byte m_packetId; // PacketType
        /// <summary>
        /// This field sits at offset 6, not on an 8-byte boundary. Only Pack = 1 keeps it there;
        /// default packing would insert padding and misread the rest of the header.
        /// </summary>
        public ulong m_sessionUID;
        public float m_sessionTime;
        public uint m_frameIdentifier;
        public byte m_playerCarIndex;
        public byte m_secondaryPlayerCarIndex; // 255 if no second player
    }

    /// <summary>
    /// 6 floats, 6 shorts and 6 floats make 60 bytes per car, so the 22-car array in
    /// PacketMotionData takes 1320 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionData
    {
        public float m_worldPositionX;
        public float m_worldPositionY;
        public float m_worldPositionZ;
        public float m_worldVelocityX;
        public float m_worldVelocityY;
        public float m_worldVelocityZ;
        /// <summary>
        /// Divide by 32767 to get the unit-vector component. For example, 16384 gives about 0.5.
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
        /// The array always has 22 entries, however many cars are running. A car index such as
        /// m_playerCarIndex must be 0..21 to address it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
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

    /// <summary>
    /// A float followed by an sbyte makes 5 bytes with no padding. The 21 zones of the session
    /// packet take 105 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MarshalZone
    {
        /// <summary>
        /// Multiply by m_trackLength to get metres. For example, 0.25 on a 5000 m lap is the 1250 m
        /// point.
        /// </summary>
        public float m_zoneStart; // fraction (0..1) of the way through the lap
        public sbyte m_zoneFlag;
    }

    /// <summary>
    /// Five one-byte fields make 5 bytes per sample. The 20-entry array in PacketSessionData takes
    /// 100 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WeatherForecastSample
    {
        public byte m_sessionType;
        public byte m_timeOffset;
        public byte m_weather;
        public sbyte m_trackTemperature;
        public sbyte m_airTemperature;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketSessionData
    {
        public PacketHeader m_header;
        public byte m_weather;
        public sbyte m_trackTemperature; // celsius
        public sbyte m_airTemperature;
        public byte m_totalLaps;
        /// <summary>
        /// A ushort caps the value at 65535 m.
        /// </summary>
        public ushort m_trackLength; // metres
        public byte m_sessionType;
        public sbyte m_trackId; // -1 for unknown
        public byte m_formula;
        /// <summary>
        /// A ushort caps the value at 65535 s, about 18.2 hours.
        /// </summary>
        public ushort m_sessionTimeLeft; // seconds
        public ushort m_sessionDuration;
        public byte m_pitSpeedLimit;
        public byte m_gamePaused;
        public byte m_isSpectating;
        public byte m_spectatorCarIndex;
        public byte m_sliProNativeSupport;
        public byte m_numMarshalZones;
        /// <summary>
        /// The array is always 21 entries long. m_numMarshalZones, read just before it, says how
        /// many entries the game filled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public MarshalZone[] m_marshalZones;
        public byte m_safetyCarStatus;
        public byte m_networkGame;
        public byte m_numWeatherForecastSamples;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public WeatherForecastSample[] m_weatherForecastSamples;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapData
    {
        public float m_lastLapTime; // seconds
        public float m_currentLapTime;
        /// <summary>
        /// Sector times are ushort milliseconds, so they top out at 65535 ms, about 65.5 s. Lap
        /// times in this year's layout are float seconds instead.
        /// </summary>
        public ushort m_sector1TimeInMS;
        public ushort m_sector2TimeInMS;
        public float m_bestLapTime;
        /// <summary>
        /// This single byte leaves the following ushort fields at odd offsets (17, 19, ...). That
        /// layout only holds with Pack = 1.
        /// </summary>
        public byte m_bestLapNum;
        public ushort m_bestLapSector1TimeInMS;
        public ushort m_bestLapSector2TimeInMS;
        public ushort m_bestLapSector3TimeInMS;
        public ushort m_bestOverallSector1TimeInMS;
        public byte m_bestOverallSector1LapNum;
        public ushort m_bestOverallSector2TimeInMS;
        public byte m_bestOverallSector2LapNum;
        public ushort m_bestOverallSector3TimeInMS;
        public byte m_bestOverallSector3LapNum;
        public float m_lapDistance;
        public float m_totalDistance;
        public float m_safetyCarDelta;
        public byte m_carPosition;
        public byte m_currentLapNum;
        public byte m_pitStatus;
        public byte m_sector;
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
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public LapData[] m_lapData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketEventData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_eventStringCode;
        /// <summary>
        /// Seven bytes are read whatever the event code. EventPenalty fills all 7. EventFastestLap
        /// uses only 5, with its float at offset 1; the rest of the bytes are left over.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public byte[] m_eventDetails; // read apart, by the event code, through the Event... structs
    }

    /// <summary>
    /// A byte followed by a float is 5 bytes here. With default packing the float would move to
    /// offset 4 and read the wrong bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventFastestLap
    {
        public byte vehicleIdx;
        public float lapTime; // seconds
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventRetirement
    {
        public byte vehicleIdx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventTeamMateInPits
    {
        public byte vehicleIdx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventRaceWinner
    {
        public byte vehicleIdx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventPenalty
    {
        public byte penaltyType;
        public byte infringementType;
        public byte vehicleIdx;
        public byte otherVehicleIdx;
        public byte time;
        public byte lapNum;
        public byte placesGained;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventSpeedTrap
    {
        public byte vehicleIdx;
        public float speed; // km/h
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
        /// StructLayout defaults to CharSet.Ansi, so each char marshals as a single byte and the
        /// name takes 48 bytes on the wire. Switching to a Unicode char set would double the width
        /// and shift m_yourTelemetry and every later participant.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public char[] m_name; // UTF-8, nul-terminated
        public byte m_yourTelemetry;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsData
    {
        public PacketHeader m_header;
        public byte m_numActiveCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public ParticipantData[] m_participants;
    }

    /// <summary>
    /// 22 of these follow the header. Their size depends on Pack = 1: m_fuelLoad comes straight
    /// after the single m_ballast byte and would otherwise be padded by 3 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarSetupData
    {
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
        public float m_rearLeftTyrePressure;
        public float m_rearRightTyrePressure;
        public float m_frontLeftTyrePressure;
        public float m_frontRightTyrePressure;
        public byte m_ballast;
        public float m_fuelLoad;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarSetupData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarSetupData[] m_carSetups;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarTelemetryData
    {
        /// <summary>
        /// A ushort followed by floats puts m_throttle at offset 2. Only the packing of 1 lets it
        /// sit there.
        /// </summary>
        public ushort m_speed; // km/h
        public float m_throttle; // 0..1
        public float m_steer;
        public float m_brake;
        public byte m_clutch; // 0..100
        public sbyte m_gear; // -1 = R, 0 = N
        public ushort m_engineRPM;
        public byte m_drs;
        public byte m_revLightsPercent;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] m_brakesTemperature; // RL, RR, FL, FR
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresSurfaceTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresInnerTemperature;
        public ushort m_engineTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_tyresPressure; // PSI
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_surfaceType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarTelemetryData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarTelemetryData[] m_carTelemetryData;
        /// <summary>
        /// In this year's layout the held buttons arrive here, once per telemetry packet. Cast the
        /// value to Buttons to test them.
        /// </summary>
        public uint m_buttonStatus; // bit flags, see Buttons
        public byte m_mfdPanelIndex;
        public byte m_mfdPanelIndexSecondaryPlayer;
        public sbyte m_suggestedGear;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarStatusData
    {
        public byte m_tractionControl;
        public byte m_antiLockBrakes;
        public byte m_fuelMix;
        public byte m_frontBrakeBias;
        public byte m_pitLimiterStatus;
        public float m_fuelInTank;
        public float m_fuelCapacity;
        public float m_fuelRemainingLaps;
        public ushort m_maxRPM;
        public ushort m_idleRPM;
        public byte m_maxGears;
        public byte m_drsAllowed;
        public ushort m_drsActivationDistance;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresWear; // percent
        public byte m_actualTyreCompound;
        public byte m_visualTyreCompound;
        public byte m_tyresAgeLaps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresDamage;
        public byte m_frontLeftWingDamage;
        public byte m_frontRightWingDamage;
        public byte m_rearWingDamage;
        public byte m_drsFault;
        public byte m_engineDamage;
        public byte m_gearBoxDamage;
        /// <summary>
        /// An sbyte, so the -1 "invalid" value stays negative instead of reading as 255.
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
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarStatusData[] m_carStatusData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FinalClassificationData
    {
        public byte m_position;
        public byte m_numLaps;
        public byte m_gridPosition;
        public byte m_points;
        public byte m_numPitStops;
        public byte m_resultStatus;
        public float m_bestLapTime; // seconds
        /// <summary>
        /// An 8-byte double, unlike the float best lap before it. It adds 8 to the struct's size.
        /// </summary>
        public double m_totalRaceTime; // seconds, without penalties
        public byte m_penaltiesTime;
        public byte m_numPenalties;
        public byte m_numTyreStints;
        /// <summary>
        /// Eight slots are always present. m_numTyreStints says how many the game filled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsActual;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsVisual;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketFinalClassificationData
    {
        public PacketHeader m_header;
        public byte m_numCars;
        /// <summary>
        /// Always 22 entries. m_numCars gives the count the game reports.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public FinalClassificationData[] m_classificationData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LobbyInfoData
    {
        public byte m_aiControlled;
        public byte m_teamId;
        public byte m_nationality;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public char[] m_name; // UTF-8, nul-terminated
        public byte m_readyStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketLobbyInfoData
    {
        public PacketHeader m_header;
        public byte m_numPlayers;
        /// <summary>
        /// Always 22 entries. m_numPlayers gives the count the game reports.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public LobbyInfoData[] m_lobbyPlayers;
    }
}
