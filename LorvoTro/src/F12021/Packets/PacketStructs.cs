using System.Runtime.InteropServices;

namespace LorvoTro.F12021.Packets
{
    // Wire layout of the 2021 format: the order and sizes of the game's UDP specification for that
    // year, Pack = 1, little-endian; the readers convert each datagram with
    // PacketUtilities.ConvertToPacket.

    public enum PacketType : byte
    {
        /// <summary>
        /// Values 10 and 11 exist only in this year's format. The 2020 enum stops at LobbyInfo = 9.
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
        CarDamage = 10,
        SessionHistory = 11,
    }

    /// <summary>
    /// Bits of the button status the game reports (one name per bit, listed when held).
    /// </summary>
    [System.Flags]
    public enum Buttons : uint
    {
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
        /// <summary>
        /// Bits 0x8000 to 0x80000 are new in this layout. The status now arrives through the event
        /// packet's EventButtons, since this year's telemetry packet has no button field.
        /// </summary>
        RightStickLeft = 0x00008000,
        RightStickRight = 0x00010000,
        RightStickUp = 0x00020000,
        RightStickDown = 0x00040000,
        Special = 0x00080000,
    }

    /// <summary>
    /// Same 24 bytes and offsets as the 2020 header. A reader can check m_packetFormat before
    /// picking which namespace's structs to use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader
    {
        public ushort m_packetFormat;
        public byte m_gameMajorVersion;
        public byte m_gameMinorVersion;
        public byte m_packetVersion;
        public byte m_packetId; // PacketType
        public ulong m_sessionUID;
        public float m_sessionTime;
        public uint m_frameIdentifier;
        public byte m_playerCarIndex;
        public byte m_secondaryPlayerCarIndex; // 255 if no second player
    }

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
        /// Divide by 32767 for the unit-vector component. For example, -32767 gives -1.0.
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
        /// Always 22 cars of 60 bytes each. A header car index must be 0..21 to address an entry.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarMotionData[] m_carMotionData;
        /// <summary>
        /// Index these four-entry arrays with MotionDataWheelOrder; entry 0 is rear left.
        /// </summary>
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
        public float m_zoneStart; // fraction (0..1) of the way through the lap
        public sbyte m_zoneFlag;
    }

    /// <summary>
    /// Grown to 8 bytes by the two change fields and m_rainPercentage, against 5 bytes in the 2020
    /// layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WeatherForecastSample
    {
        public byte m_sessionType;
        public byte m_timeOffset;
        public byte m_weather;
        public sbyte m_trackTemperature;
        /// <summary>
        /// A signed change value, so a fall in temperature stays negative.
        /// </summary>
        public sbyte m_trackTemperatureChange;
        public sbyte m_airTemperature;
        public sbyte m_airTemperatureChange;
        public byte m_rainPercentage;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketSessionData
    {
        public PacketHeader m_header;
        public byte m_weather;
        public sbyte m_trackTemperature; // celsius
        public sbyte m_airTemperature;
        public byte m_totalLaps;
        public ushort m_trackLength; // metres
        public byte m_sessionType;
        public sbyte m_trackId; // -1 for unknown
        public byte m_formula;
        public ushort m_sessionTimeLeft; // seconds
        public ushort m_sessionDuration;
        public byte m_pitSpeedLimit;
        public byte m_gamePaused;
        public byte m_isSpectating;
        public byte m_spectatorCarIndex;
        public byte m_sliProNativeSupport;
        public byte m_numMarshalZones;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public MarshalZone[] m_marshalZones;
        public byte m_safetyCarStatus;
        public byte m_networkGame;
        public byte m_numWeatherForecastSamples;
        /// <summary>
        /// 56 samples of 8 bytes make 448 bytes. Every field after this array depends on both the
        /// count and the sample size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public WeatherForecastSample[] m_weatherForecastSamples;
        /// <summary>
        /// These trailing fields exist only in this year's layout. They start right after the
        /// 56-sample array.
        /// </summary>
        public byte m_forecastAccuracy;
        public byte m_aiDifficulty;
        /// <summary>
        /// Three 4-byte identifiers that follow one another with no padding.
        /// </summary>
        public uint m_seasonLinkIdentifier;
        public uint m_weekendLinkIdentifier;
        public uint m_sessionLinkIdentifier;
        public byte m_pitStopWindowIdealLap;
        public byte m_pitStopWindowLatestLap;
        public byte m_pitStopRejoinPosition;
        public byte m_steeringAssist;
        public byte m_brakingAssist;
        public byte m_gearboxAssist;
        public byte m_pitAssist;
        public byte m_pitReleaseAssist;
        public byte m_ERSAssist;
        public byte m_DRSAssist;
        public byte m_dynamicRacingLine;
        public byte m_dynamicRacingLineType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapData
    {
        /// <summary>
        /// Lap times are now uint milliseconds, not float seconds. For example, 83.456 s reads as
        /// 83456.
        /// </summary>
        public uint m_lastLapTimeInMS;
        public uint m_currentLapTimeInMS;
        public ushort m_sector1TimeInMS;
        public ushort m_sector2TimeInMS;
        /// <summary>
        /// Still a float: a value below zero means the car has not yet crossed the line.
        /// </summary>
        public float m_lapDistance; // metres, can be negative before the line
        public float m_totalDistance;
        public float m_safetyCarDelta;
        public byte m_carPosition;
        public byte m_currentLapNum;
        public byte m_pitStatus;
        public byte m_numPitStops;
        public byte m_sector; // 0 = sector1, 1 = sector2, 2 = sector3
        public byte m_currentLapInvalid;
        public byte m_penalties;
        public byte m_warnings;
        public byte m_numUnservedDriveThroughPens;
        public byte m_numUnservedStopGoPens;
        public byte m_gridPosition;
        public byte m_driverStatus;
        public byte m_resultStatus;
        public byte m_pitLaneTimerActive;
        /// <summary>
        /// ushort milliseconds, so the value caps at 65535 ms, about 65.5 s.
        /// </summary>
        public ushort m_pitLaneTimeInLaneInMS;
        public ushort m_pitStopTimerInMS;
        public byte m_pitStopShouldServePen;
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
        /// Eight detail bytes in this layout. EventPenalty and EventSpeedTrap use 7 of them and
        /// EventButtons uses 4; the rest are left over.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_eventDetails; // read apart, by the event code, through the Event... structs
    }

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

    /// <summary>
    /// 1 + 4 + 1 + 1 makes 7 bytes. The two trailing bytes are new since the 2020 layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventSpeedTrap
    {
        public byte vehicleIdx;
        public float speed; // km/h
        public byte isOverallFastestInSession;
        public byte isDriverFastestInSession;
    }

    /// <summary>
    /// The button status moved into the event packet in this layout. Read the first 4 detail bytes
    /// as this struct and cast the value to Buttons.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventButtons
    {
        public uint m_buttonStatus; // bit flags of the buttons held
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantData
    {
        public byte m_aiControlled;
        public byte m_driverId; // 255 if network human
        public byte m_networkId;
        public byte m_teamId;
        public byte m_myTeam;
        public byte m_raceNumber;
        public byte m_nationality;
        /// <summary>
        /// Default CharSet.Ansi marshals each char as one byte, so the name is 48 bytes wide. A
        /// Unicode char set would make it 96.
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
        public ushort m_speed; // km/h
        public float m_throttle; // 0..1
        public float m_steer;
        public float m_brake;
        public byte m_clutch; // 0..100
        public sbyte m_gear; // -1 = R, 0 = N
        public ushort m_engineRPM;
        public byte m_drs;
        public byte m_revLightsPercent;
        /// <summary>
        /// This ushort is new in this layout. It pushes m_brakesTemperature and every later field 2
        /// bytes further than in 2020, from offset 20 to 22.
        /// </summary>
        public ushort m_revLightsBitValue;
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
        /// Unlike the 2020 layout, no button status sits between the car array and these bytes.
        /// </summary>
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
        /// <summary>
        /// Tyre wear and damage are absent here. In this layout they come in PacketCarDamageData.
        /// </summary>
        public byte m_actualTyreCompound;
        public byte m_visualTyreCompound;
        public byte m_tyresAgeLaps;
        public sbyte m_vehicleFiaFlags; // -1 invalid, 0 none, 1 green, 2 blue, 3 yellow
        public float m_ersStoreEnergy; // Joules
        public byte m_ersDeployMode;
        public float m_ersHarvestedThisLapMGUK;
        public float m_ersHarvestedThisLapMGUH;
        public float m_ersDeployedThisLap;
        public byte m_networkPaused;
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
        /// <summary>
        /// uint milliseconds now. It has the same 4-byte width as the 2020 float, so the struct
        /// size does not change but the unit does.
        /// </summary>
        public uint m_bestLapTimeInMS;
        public double m_totalRaceTime; // seconds, without penalties
        public byte m_penaltiesTime;
        public byte m_numPenalties;
        public byte m_numTyreStints;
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
        public byte m_carNumber;
        public byte m_readyStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketLobbyInfoData
    {
        public PacketHeader m_header;
        public byte m_numPlayers;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public LobbyInfoData[] m_lobbyPlayers;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDamageData
    {
        /// <summary>
        /// A float percentage here, where the 2020 layout used whole-percent bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_tyresWear; // percent
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_brakesDamage;
        public byte m_frontLeftWingDamage;
        public byte m_frontRightWingDamage;
        public byte m_rearWingDamage;
        public byte m_floorDamage;
        public byte m_diffuserDamage;
        public byte m_sidepodDamage;
        public byte m_drsFault;
        public byte m_gearBoxDamage;
        public byte m_engineDamage;
        public byte m_engineMGUHWear;
        public byte m_engineESWear;
        public byte m_engineCEWear;
        public byte m_engineICEWear;
        public byte m_engineMGUKWear;
        public byte m_engineTCWear;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarDamageData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarDamageData[] m_carDamageData;
    }

    /// <summary>
    /// Eleven bytes per lap. The 100-entry array in PacketSessionHistoryData takes 1100 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapHistoryData
    {
        public uint m_lapTimeInMS;
        public ushort m_sector1TimeInMS;
        public ushort m_sector2TimeInMS;
        public ushort m_sector3TimeInMS;
        /// <summary>
        /// Test each bit on its own. For example, 0x0D means the lap, sector 2 and sector 3 are
        /// valid but sector 1 is not.
        /// </summary>
        public byte m_lapValidBitFlags; // 0x01 lap, 0x02 s1, 0x04 s2, 0x08 s3 valid
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TyreStintHistoryData
    {
        public byte m_endLap;
        public byte m_tyreActualCompound;
        public byte m_tyreVisualCompound;
    }

    /// <summary>
    /// One packet carries the history of the single car m_carIdx.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketSessionHistoryData
    {
        public PacketHeader m_header;
        public byte m_carIdx;
        public byte m_numLaps;
        public byte m_numTyreStints;
        public byte m_bestLapTimeLapNum;
        public byte m_bestSector1LapNum;
        public byte m_bestSector2LapNum;
        public byte m_bestSector3LapNum;
        /// <summary>
        /// Always 100 entries, whatever m_numLaps says.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public LapHistoryData[] m_lapHistoryData;
        /// <summary>
        /// Always 8 entries of 3 bytes each; m_numTyreStints gives the count the game reports.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public TyreStintHistoryData[] m_tyreStintsHistoryData;
    }

    /// <summary>
    /// Order of the wheel arrays of the motion packet.
    /// </summary>
    public enum MotionDataWheelOrder
    {
        RearLeft = 0,
        RearRight = 1,
        FrontLeft = 2,
        FrontRight = 3,
    }
}
