using System.Linq;
using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    // The UDP packets of Project CARS 2 / 3 and Automobilista 2 (protocol version 2, the games'
    // published SMS_UDP_Definitions.hpp layout, packed to 1 byte). Each datagram starts with a
    // PacketBase whose mPacketType says which packet follows.

    public enum EUDPStreamerPacketHandlerType : byte
    {
        /// <summary>
        /// Compared with the byte in PacketBase.mPacketType, so the values must stay as the game
        /// numbers them.
        /// </summary>
        eCarPhysics = 0,
        eRaceDefinition = 1,
        eParticipants = 2,
        eTimings = 3,
        eGameState = 4,
        eWeatherState = 5,
        eVehicleNames = 6,
        eTimeStats = 7,
        eParticipantVehicleNames = 8,
    }

    /// <summary>Low nibble of sParticipantInfo.sPitModeSchedule.</summary>
    public enum EPitMode : byte
    {
        /// <summary>
        /// Same numbering as ePitMode in the shared-memory enums.
        /// </summary>
        None = 0,
        DrivingIntoPits = 1,
        InPit = 2,
        DrivingOutPits = 3,
        InGarage = 4,
        DrivingOutOfGarage = 5,
    }

    /// <summary>
    /// Pack = 1 leaves no padding: 4 + 4 + 1 + 1 + 1 + 1 = 12 bytes. A datagram must hold at least
    /// this much to be read at all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketBase
    {
        public uint mPacketNumber;
        public uint mCategoryPacketNumber;
        public byte mPartialPacketIndex;
        public byte mPartialPacketNumber;
        public EUDPStreamerPacketHandlerType mPacketType;
        public byte mPacketVersion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sTelemetryData
    {
        /// <summary>
        /// Every packet struct starts with this header, so the header read from the first 12 bytes
        /// matches the sBase of the full packet.
        /// </summary>
        public PacketBase sBase;
        public sbyte sViewedParticipantIndex;
        public byte sUnfilteredThrottle;
        public byte sUnfilteredBrake;
        public sbyte sUnfilteredSteering;
        public byte sUnfilteredClutch;
        public byte sCarFlags;
        /// <summary>
        /// Signed, so temperatures below zero come through.
        /// </summary>
        public short sOilTempCelsius;
        public ushort sOilPressureKPa;
        public short sWaterTempCelsius;
        public ushort sWaterPressureKpa;
        public ushort sFuelPressureKpa;
        public byte sFuelCapacity;
        public byte sBrakeRaw;
        public byte sThrottleRaw;
        public byte sClutchRaw;
        public float sFuelLevel;
        public float sSpeed;
        public ushort sRpm;
        public ushort sMaxRpm;
        public sbyte sSteering;
        /// <summary>Low nibble: gear (15 reverse); high nibble: number of gears.</summary>
        public byte sGearNumGears;
        public byte sBoostAmount;
        public byte sCrashState;
        public float sOdometerKM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sOrientation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sLocalVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sWorldVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sAngularVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sLocalAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sWorldAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sExtentsCentre;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTyreFlags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTerrain;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreRPS;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTyreTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreHeightAboveGround;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTyreWearRaw;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sBrakeDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sSuspensionDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public short[] sBrakeTempCelsius;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreTreadTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreLayerTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreCarcassTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreRimTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreInternalAirTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreTempLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreTempCenter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreTempRight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sWheelLocalPositionY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sRideHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sSuspensionTravel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sSuspensionVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sSuspensionRideHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sAirPressure;
        public float sEngineSpeed;
        public float sEngineTorque;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] sWings;
        public byte sHandBrakeRaw;
        public byte sAeroDamageRaw;
        public byte sEngineDamageRaw;
        public uint sJoyPad0;
        public byte sDPad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160)]
        public byte[] sTyreCompound;
        public float sTurboBoostPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sFullPosition;
        public byte sBrakeBiasRaw;
        /// <summary>
        /// Pack = 1 puts this uint right after the one-byte bias with no padding, as on the wire.
        /// </summary>
        public uint sTickCount;

        /// <summary>-1 reverse, 0 neutral, else the gear.</summary>
        public int SelectedGear
        {
            get
            {
                // Low nibble: 0x63 gives gear 3, and 0x6F gives 15, which is reported as -1.
                var gear = sGearNumGears & 0x0F;
                return gear == 15 ? -1 : gear;
            }
        }

        /// <summary>
        /// High nibble: 0x63 gives 6 gears.
        /// </summary>
        public int NumGears => (sGearNumGears & 0xF0) >> 4;

        // The game sends these as bytes over 0..255; the manager reads them as fractions (0..1).
        public float sBrake => sBrakeRaw / 255f;
        public float sThrottle => sThrottleRaw / 255f;
        public float sClutch => sClutchRaw / 255f;
        public float sHandBrake => sHandBrakeRaw / 255f;
        public float sAeroDamage => sAeroDamageRaw / 255f;
        public float sEngineDamage => sEngineDamageRaw / 255f;
        public float sBrakeBias => sBrakeBiasRaw / 255f;
        /// <summary>
        /// 128 becomes about 0.502 and 255 becomes 1. Null while the array is unset, as in a
        /// default struct.
        /// </summary>
        public float[] sTyreWear => sTyreWearRaw?.Select(i => i / 255f).ToArray();
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sRaceData
    {
        public PacketBase sBase;
        public float sWorldFastestLapTime;
        public float sPersonalFastestLapTime;
        public float sPersonalFastestSector1Time;
        public float sPersonalFastestSector2Time;
        public float sPersonalFastestSector3Time;
        public float sWorldFastestSector1Time;
        public float sWorldFastestSector2Time;
        public float sWorldFastestSector3Time;
        public float sTrackLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sTrackLocation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sTrackVariation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sTranslatedTrackLocation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sTranslatedTrackVariation;
        /// <summary>Laps, or minutes when the top bit is set.</summary>
        public ushort sLapsTimeInEvent;
        public sbyte sEnforcedPitStopLap;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantName
    {
        /// <summary>
        /// The raw 64 bytes are turned into a string only by GetName.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] value;

        public string GetName() => PC2Helper.getNameFromBytes(value);
    }

    /// <summary>Names of up to 16 participants; partial packet n holds participants 16n..16n+15.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantsData
    {
        /// <summary>
        /// With Pack = 1: 12 + 4 + 16 × 64 + 16 × 4 + 16 × 2 = 1136 bytes, the size the reader
        /// requires.
        /// </summary>
        public PacketBase sBase;
        public uint sParticipantsChangedTimestamp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public sParticipantName[] sName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public uint[] sNationality;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public ushort[] sIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public short[] sWorldPosition;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public short[] sOrientation;
        public ushort sCurrentLapDistance;
        /// <summary>Top bit: the entry is active; low 7 bits: the position.</summary>
        public byte sRacePosition;
        /// <summary>Low 3 bits: the sector (0-based).</summary>
        public byte sSector;
        public byte sHighestFlag;
        public byte sPitModeSchedule;
        public ushort sCarIndex;
        public byte sRaceState;
        public byte sCurrentLap;
        public float sCurrentTime;
        public float sCurrentSectorTime;
        public ushort sMPParticipantIndex;

        /// <summary>
        /// Only the low 3 bits: 0x0A gives sector 2, and the upper bits are not part of it.
        /// </summary>
        public int Sector => sSector & 0x07;

        /// <summary>
        /// 0x21 gives 1, DrivingIntoPits; the high nibble is not read here.
        /// </summary>
        public EPitMode PitMode => (EPitMode)(sPitModeSchedule & 0x0F);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sTimingsData
    {
        public PacketBase sBase;
        public sbyte sNumParticipants;
        public uint sParticipantsChangedTimestamp;
        public float sEventTimeRemaining;
        public float sSplitTimeAhead;
        public float sSplitTimeBehind;
        public float sSplitTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public sParticipantInfo[] sParticipants;
        public ushort sLocalParticipantIndex;
        public uint sTickCount;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sGameStateData
    {
        /// <summary>
        /// With Pack = 1 this packet is 22 bytes.
        /// </summary>
        public PacketBase sBase;
        public ushort mBuildVersionNumber;
        /// <summary>Low 3 bits: game state; the next 3: session state.</summary>
        public sbyte mGameState;
        /// <summary>
        /// sbyte, so these run -128..127 in whole units only.
        /// </summary>
        public sbyte sAmbientTemperature;
        public sbyte sTrackTemperature;
        public byte sRainDensity;
        public byte sSnowDensity;
        public sbyte sWindSpeed;
        public sbyte sWindDirectionX;
        public sbyte sWindDirectionY;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantStatsInfo
    {
        public float sFastestLapTime;
        public float sLastLapTime;
        public float sLastSectorTime;
        public float sFastestSector1Time;
        public float sFastestSector2Time;
        public float sFastestSector3Time;
        public uint sParticipantOnlineRep;
        public ushort sMPParticipantIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantsStats
    {
        /// <summary>
        /// 32 entries of 30 bytes, 960 in all; sTimeStatsData totals 976 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public sParticipantStatsInfo[] sParticipants;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sTimeStatsData
    {
        public PacketBase sBase;
        public uint sParticipantsChangedTimestamp;
        public sParticipantsStats sStats;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sVehicleInfo
    {
        /// <summary>
        /// The reader uses this as an array index after checking it against MaxParticipants.
        /// </summary>
        public ushort sIndex;
        /// <summary>
        /// Packed right after the ushort, so each sVehicleInfo is 2 + 4 + 64 = 70 bytes.
        /// </summary>
        public uint sClass;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sName;
    }

    /// <summary>Vehicle names of up to 16 participants (partial packets as for the names).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantVehicleNamesData
    {
        public PacketBase sBase;
        /// <summary>
        /// 16 × 70 bytes after the 12-byte header, 1132 in all.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public sVehicleInfo[] sVehicles;
    }

    /// <summary>
    /// A name the packets gave for one participant (its driver or its vehicle).
    /// </summary>
    public class ParticipantName
    {
        public string Name { get; set; }
    }
}
