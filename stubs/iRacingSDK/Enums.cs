// Stand-in for iRacingSDK's enumerations (outside assembly, no package): the bit fields and enums
// of the iRacing telemetry (irsdk_defines.h values), with the member names the parts use.
using System;

namespace iRacingSDK
{
    [Flags]
    public enum SessionFlags
    {
        Checkered = 0x00000001,
        White = 0x00000002,
        Green = 0x00000004,
        Yellow = 0x00000008,
        Red = 0x00000010,
        Blue = 0x00000020,
        Debris = 0x00000040,
        Crossed = 0x00000080,
        YellowWaving = 0x00000100,
        OneLapToGreen = 0x00000200,
        GreenHeld = 0x00000400,
        TenToGo = 0x00000800,
        FiveToGo = 0x00001000,
        RandomWaving = 0x00002000,
        Caution = 0x00004000,
        caution_waving = 0x00008000,
        Black = 0x00010000,
        Disqualify = 0x00020000,
        Servicible = 0x00040000,
        Furled = 0x00080000,
        Repair = 0x00100000,
    }

    [Flags]
    public enum EngineWarnings
    {
        StallValue = 0x08,
        PitSpeedLimiter = 0x10,
    }

    public enum TrackLocation
    {
        NotInWorld = -1,
        InPitStall = 1,
        OnTrack = 3,
    }
}
