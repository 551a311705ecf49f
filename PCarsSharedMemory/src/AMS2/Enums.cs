namespace PCarsSharedMemory.AMS2
{
    /// <summary>
    /// The enumerations of Automobilista 2's SharedMemory.h.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Members after the first take implicit consecutive values, and the uint fields of
        /// AMS2APIStruct are cast to these enums, so inserting or reordering a member changes the
        /// meaning of every later number.
        /// </summary>
        public enum eGameState : uint
        {
            GAME_EXITED = 0,
            GAME_FRONT_END,
            GAME_INGAME_PLAYING,
            GAME_INGAME_PAUSED,
            GAME_INGAME_INMENU_TIME_TICKING,
            GAME_INGAME_RESTARTING,
            GAME_INGAME_REPLAY,
            GAME_FRONT_END_REPLAY,
        }

        public enum eSessionState : uint
        {
            SESSION_INVALID = 0,
            SESSION_PRACTICE,
            SESSION_TEST,
            SESSION_QUALIFY,
            SESSION_FORMATION_LAP,
            SESSION_RACE,
            SESSION_TIME_ATTACK,
        }

        public enum eRaceState : uint
        {
            RACESTATE_INVALID = 0,
            RACESTATE_NOT_STARTED,
            RACESTATE_RACING,
            RACESTATE_FINISHED,
            RACESTATE_DISQUALIFIED,
            RACESTATE_RETIRED,
            RACESTATE_DNF,
        }

        public enum eFlagColors : uint
        {
            FLAG_COLOUR_NONE = 0,
            FLAG_COLOUR_GREEN,
            FLAG_COLOUR_BLUE,
            FLAG_COLOUR_WHITE_SLOW_CAR,
            FLAG_COLOUR_WHITE_FINAL_LAP,
            FLAG_COLOUR_RED,
            FLAG_COLOUR_YELLOW,
            /// <summary>
            /// Five flags sit above this one, so FLAG_COLOUR_YELLOW is 6 and FLAG_COLOUR_CHEQUERED
            /// is 11 here, where the Project CARS 1 enum has 4 and 7. Decode AMS2's
            /// mHighestFlagColour with this enum only.
            /// </summary>
            FLAG_COLOUR_DOUBLE_YELLOW,
            FLAG_COLOUR_BLACK_AND_WHITE,
            FLAG_COLOUR_BLACK_ORANGE_CIRCLE,
            FLAG_COLOUR_BLACK,
            FLAG_COLOUR_CHEQUERED,
            // Names of the two white flags from the first game's header.
            FLAG_COLOUR_SLOW_CAR = FLAG_COLOUR_WHITE_SLOW_CAR,
            FLAG_COLOUR_WHITE = FLAG_COLOUR_WHITE_FINAL_LAP,
        }

        public enum ePitMode : uint
        {
            PIT_MODE_NONE = 0,
            PIT_MODE_DRIVING_INTO_PITS,
            PIT_MODE_IN_PIT,
            PIT_MODE_DRIVING_OUT_OF_PITS,
            PIT_MODE_IN_GARAGE,
            PIT_MODE_DRIVING_OUT_OF_GARAGE,
        }

        public enum ePitSchedule : uint
        {
            PIT_SCHEDULE_NONE = 0,
            PIT_SCHEDULE_PLAYER_REQUESTED,
            PIT_SCHEDULE_ENGINEER_REQUESTED,
            PIT_SCHEDULE_DAMAGE_REQUESTED,
            PIT_SCHEDULE_MANDATORY,
            PIT_SCHEDULE_DRIVE_THROUGH,
            PIT_SCHEDULE_STOP_GO,
            PIT_SCHEDULE_PITSPOT_OCCUPIED,
        }

        [System.Flags]
        public enum eCarFlags : uint
        {
            /// <summary>
            /// Bit flags read from mCarFlags; several can be set at once, e.g. 18 is
            /// CAR_ENGINE_ACTIVE plus CAR_ABS. Test with a mask, not equality.
            /// </summary>
            CAR_HEADLIGHT = 1,
            CAR_ENGINE_ACTIVE = 2,
            CAR_ENGINE_WARNING = 4,
            CAR_SPEED_LIMITER = 8,
            CAR_ABS = 16,
            CAR_HANDBRAKE = 32,
            CAR_TC = 64,
            CAR_SCS = 128,
        }

        [System.Flags]
        public enum eDrsState : uint
        {
            /// <summary>
            /// Bits of mDrsState, combined the same way: 9 means installed and available now.
            /// </summary>
            DRS_INSTALLED = 1,
            DRS_ZONE_RULES = 2,
            DRS_AVAILABLE_NEXT = 4,
            DRS_AVAILABLE_NOW = 8,
            DRS_ACTIVE = 16,
        }

        public enum eTerrain : uint
        {
            /// <summary>
            /// One value per wheel in mTerrain; counting from 0, TERRAIN_RALLY_TARMAC comes out as
            /// 50.
            /// </summary>
            TERRAIN_ROAD = 0,
            TERRAIN_LOW_GRIP_ROAD,
            TERRAIN_BUMPY_ROAD1,
            TERRAIN_BUMPY_ROAD2,
            TERRAIN_BUMPY_ROAD3,
            TERRAIN_MARBLES,
            TERRAIN_GRASSY_BERMS,
            TERRAIN_GRASS,
            TERRAIN_GRAVEL,
            TERRAIN_BUMPY_GRAVEL,
            TERRAIN_RUMBLE_STRIPS,
            TERRAIN_DRAINS,
            TERRAIN_TYREWALLS,
            TERRAIN_CEMENTWALLS,
            TERRAIN_GUARDRAILS,
            TERRAIN_SAND,
            TERRAIN_BUMPY_SAND,
            TERRAIN_DIRT,
            TERRAIN_BUMPY_DIRT,
            TERRAIN_DIRT_ROAD,
            TERRAIN_BUMPY_DIRT_ROAD,
            TERRAIN_PAVEMENT,
            TERRAIN_DIRT_BANK,
            TERRAIN_WOOD,
            TERRAIN_DRY_VERGE,
            TERRAIN_EXIT_RUMBLE_STRIPS,
            TERRAIN_GRASSCRETE,
            TERRAIN_LONG_GRASS,
            TERRAIN_SLOPE_GRASS,
            TERRAIN_COBBLES,
            TERRAIN_SAND_ROAD,
            TERRAIN_BAKED_CLAY,
            TERRAIN_ASTROTURF,
            TERRAIN_SNOWHALF,
            TERRAIN_SNOWFULL,
            TERRAIN_DAMAGED_ROAD1,
            TERRAIN_TRAIN_TRACK_ROAD,
            TERRAIN_BUMPYCOBBLES,
            TERRAIN_ARIES_ONLY,
            TERRAIN_ORION_ONLY,
            TERRAIN_B1RUMBLES,
            TERRAIN_B2RUMBLES,
            TERRAIN_ROUGH_SAND_MEDIUM,
            TERRAIN_ROUGH_SAND_HEAVY,
            TERRAIN_SNOWWALLS,
            TERRAIN_ICE_ROAD,
            TERRAIN_RUNOFF_ROAD,
            TERRAIN_ILLEGAL_STRIP,
            TERRAIN_PAINT_CONCRETE,
            TERRAIN_PAINT_CONCRETE_ILLEGAL,
            TERRAIN_RALLY_TARMAC,
        }
    }
}
