/*
 * Defines the status, tyre and surface types: a bit-flag driver status, a four-float per-tyre
 * record of wear and three temperatures, and a list of surface codes grouped into numbered bands.
 */
using GameReaderCommon;
using System;

namespace GSIReader.NascarHeat
{
    /// <summary>
    /// Each member is a single bit, so one value can hold several at once; for example, 8 | 32 = 40
    /// reads as IN_LANE plus IS_PLAYER. No member is 0, so an empty status prints as 0.
    /// </summary>
    [Flags]
    public enum TelemetryDriverStatus
    {
        DRIVERSTATUS_PIT_SOON = 1,
        DRIVERSTATUS_PIT_DESIRE = 2,
        DRIVERSTATUS_IN_STALL = 4,
        DRIVERSTATUS_IN_LANE = 8,
        DRIVERSTATUS_WARN_NOCONTROLS = 16, // 0x00000010
        DRIVERSTATUS_IS_PLAYER = 32, // 0x00000020
        DRIVERSTATUS_NETCAR_ABANDONED = 64, // 0x00000040
        DRIVERSTATUS_PITARM_WAVING = 128, // 0x00000080
        DRIVERSTATUS_PLAYER_STRANDED = 256, // 0x00000100
    }

    /// <summary>
    /// There is no layout attribute, so the four floats keep their declared order: Wear, then the
    /// inner, middle and outer temperatures.
    /// </summary>
    public struct TireStatus
    {
        public float Wear;
        public float InnerTemp;
        public float MiddleTemp;
        public float OuterTemp;
    }
    
    /// <summary>
    /// The codes fall into bands: 0–7, penalty 10–16, 20–25, ST_ 100–111 and special 1000–1006.
    /// Values in the gaps, such as 8 or 17, have no name.
    /// </summary>
    public enum TelemetrySurfaceType
    {
        TERRAIN_ASPHALT = 0,
        TERRAIN_GRAVEL = 1,
        TERRAIN_DIRT = 2,
        TERRAIN_MUD = 3,
        TERRAIN_SNOW = 4,
        TERRAIN_TRACK_ASPHALT = 5,
        TERRAIN_TRACK_DIRT = 6,
        TERRAIN_APRON = 7,
        TERRAIN_PENALTY_GRASS = 10, // 0xA
        TERRAIN_PENALTY_TALLGRASS = 11, // 0xB
        TERRAIN_PENALTY_ROCK = 12, // 0xC
        TERRAIN_PENALTY_SAND = 13, // 0xD
        TERRAIN_PENALTY_WATER = 14, // 0xE
        TERRAIN_PENALTY_OFFROADMUD = 15, // 0xF
        TERRAIN_PENALTY_BERM = 16, // 0x10
        TERRAIN_GRASS = 20, // 0x14
        TERRAIN_TALLGRASS = 21, // 0x15
        TERRAIN_ROCK = 22, // 0x16
        TERRAIN_SAND = 23, // 0x17
        TERRAIN_SHALLOW_WATER = 24, // 0x18
        TERRAIN_OFFROADMUD = 25, // 0x19
        ST_DEFAULT = 100, // 0x00000064
        ST_CONCRETE = 101, // 0x00000065
        ST_FLESH = 102, // 0x00000066
        ST_FUR = 103, // 0x00000067
        ST_GLASS = 104, // 0x00000068
        ST_METAL = 105, // 0x00000069
        ST_PLASTIC = 106, // 0x0000006A
        ST_RUBBER = 107, // 0x0000006B
        ST_WOOD = 108, // 0x0000006C
        ST_CAR = 109, // 0x0000006D
        ST_WALL = 110, // 0x0000006E
        ST_INVALID = 111, // 0x0000006F
        ST_SPECIAL_PIT_ENTRY = 1000, // 0x000003E8
        ST_SPECIAL_CHEATER = 1001, // 0x000003E9
        ST_SPECIAL_PIT_EXIT_INVALID = 1002, // 0x000003EA
        ST_SPECIAL_PIT_ENTRY_2 = 1003, // 0x000003EB
        ST_SPECIAL_PIT_ENTRY_WARN = 1004, // 0x000003EC
        ST_SPECIAL_PIT_ENTRY_WARN_2 = 1005, // 0x000003ED
        ST_SPECIAL_PIT_EXIT = 1006, // 0x000003EE
    }
}
