// Stand-in for ProjectCarsListener's packet classes (outside assembly, no package): the three
// datagrams that Project CARS 1 sends (its published UDP layout, packed to 1 byte).
using System.Runtime.InteropServices;

namespace ProjectCarsListener.Packets
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct sName64
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string value;

        public static explicit operator string(sName64 name) => name.value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public short[] sWorldPosition;
        public ushort sCurrentLapDistance;
        public byte sRacePosition;
        public byte sLapsCompleted;
        public byte sCurrentLap;
        public byte sSector;
        public float sLastSectorTime;
    }

    /// <summary>Packet type 0, 1367 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class sTelemetryData
    {
        public ushort sBuildVersionNumber;
        public byte sPacketType;
        public byte sGameSessionState;
        public sbyte sViewedParticipantIndex;
        public sbyte sNumParticipants;
        public byte sUnfilteredThrottle;
        public byte sUnfilteredBrake;
        public sbyte sUnfilteredSteering;
        public byte sUnfilteredClutch;
        public byte sRaceStateFlags;
        public byte sLapsInEvent;
        public float sBestLapTime;
        public float sLastLapTime;
        public float sCurrentTime;
        public float sSplitTimeAhead;
        public float sSplitTimeBehind;
        public float sSplitTime;
        public float sEventTimeRemaining;
        public float sPersonalFastestLapTime;
        public float sWorldFastestLapTime;
        public float sCurrentSector1Time;
        public float sCurrentSector2Time;
        public float sCurrentSector3Time;
        public float sFastestSector1Time;
        public float sFastestSector2Time;
        public float sFastestSector3Time;
        public float sPersonalFastestSector1Time;
        public float sPersonalFastestSector2Time;
        public float sPersonalFastestSector3Time;
        public float sWorldFastestSector1Time;
        public float sWorldFastestSector2Time;
        public float sWorldFastestSector3Time;
        public ushort sJoyPad;
        public byte sHighestFlag;
        public byte sPitModeSchedule;
        public short sOilTempCelsius;
        public ushort sOilPressureKPa;
        public short sWaterTempCelsius;
        public ushort sWaterPressureKpa;
        public ushort sFuelPressureKpa;
        public byte sCarFlags;
        public byte sFuelCapacity;
        public byte sBrake;
        public byte sThrottle;
        public byte sClutch;
        public sbyte sSteering;
        public float sFuelLevel;
        public float sSpeed;
        public ushort sRpm;
        public ushort sMaxRpm;
        public byte sGearNumGears;
        public byte sBoostAmount;
        public sbyte sEnforcedPitStopLap;
        public byte sCrashState;
        public float sOdometerKM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sOrientation = new float[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sLocalVelocity = new float[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sWorldVelocity = new float[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sAngularVelocity = new float[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sLocalAcceleration = new float[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sWorldAcceleration = new float[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sExtentsCentre = new float[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTyreFlags = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTerrain = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreY = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreRPS = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreSlipSpeed = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTyreTemp = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTyreGrip = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreHeightAboveGround = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreLateralStiffness = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTyreWear = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sBrakeDamage = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sSuspensionDamage = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public short[] sBrakeTempCelsius = new short[4];
        /// <summary>Kelvin.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreTreadTemp = new ushort[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreLayerTemp = new ushort[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreCarcassTemp = new ushort[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreRimTemp = new ushort[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreInternalAirTemp = new ushort[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sWheelLocalPositionY = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sRideHeight = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sSuspensionTravel = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sSuspensionVelocity = new float[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sAirPressure = new ushort[4];
        public float sEngineSpeed;
        public float sEngineTorque;
        public byte sAeroDamage;
        public byte sEngineDamage;
        public sbyte sAmbientTemperature;
        public sbyte sTrackTemperature;
        public byte sRainDensity;
        public sbyte sWindSpeed;
        public sbyte sWindDirectionX;
        public sbyte sWindDirectionY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public sParticipantInfo[] sParticipantInfo = new sParticipantInfo[56];
        public float sTrackLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] sWings = new byte[2];
        public byte sDPad;
    }

    /// <summary>Packet type 1, 1347 bytes: names and best laps of the first 16 participants.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class sParticipantInfoStrings
    {
        public ushort sBuildVersionNumber;
        public byte sPacketType;
        public sName64 sCarName;
        public sName64 sCarClassName;
        public sName64 sTrackLocation;
        public sName64 sTrackVariation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public sName64[] sName = new sName64[16];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] sFastestLapTime = new float[16];
    }

    /// <summary>Packet type 2, 1028 bytes: names of 16 more participants from sOffset on.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class sParticipantInfoStringsAdditional
    {
        public ushort sBuildVersionNumber;
        public byte sPacketType;
        public byte sOffset;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public sName64[] sName = new sName64[16];
    }
}
