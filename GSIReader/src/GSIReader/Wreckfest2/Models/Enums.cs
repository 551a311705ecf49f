/*
 * Codes for the Wreckfest2 packet structs, each backed by byte or ushort so a field takes exactly
 * that many bytes in the packed layout. [Flags] and bit-valued enums hold independent bits tested
 * by masking; the rest are sequential codes from zero unless a value is pinned. AxleLocation and
 * TireLocation end in a count member that Const turns into array lengths, and DamagePart sets the
 * order of the three-bit damage fields.
 */
using System;
namespace GSIReader.Wreckfest2.Models
{

    [Flags]
    public enum AssistFlags : byte
    {
        ASSIST_FLAGS_ABS_ACTIVE = 1 << 0,
        ASSIST_FLAGS_TCS_ACTIVE = 1 << 1,
        ASSIST_FLAGS_ESC_ACTIVE = 1 << 2
    }

    public enum AssistGearbox : byte
    {
        ASSIST_GEARBOX_AUTO,
        ASSIST_GEARBOX_MANUAL,
        ASSIST_GEARBOX_MANUAL_WITH_CLUTCH
    }

    public enum AssistLevel : byte
    {
        ASSIST_LEVEL_OFF,
        ASSIST_LEVEL_HALF,
        ASSIST_LEVEL_FULL
    }

    /// <summary>
    /// AXLE_LOCATION_COUNT is 2 and is not an axle; through Const it sizes CarChassis.trackWidth,
    /// so inserting a member before it changes that struct's size.
    /// </summary>
    public enum AxleLocation : byte
    {
        AXLE_LOCATION_FRONT,
        AXLE_LOCATION_REAR,
        AXLE_LOCATION_COUNT
    }

    /// <summary>
    /// DAMAGE_MODE_OTHER is pinned at 255, so codes 3 to 254 have no name.
    /// </summary>
    public enum DamageMode : byte
    {
        DAMAGE_MODE_WRECKER,
        DAMAGE_MODE_NORMAL,
        DAMAGE_MODE_REALISTIC,
        DAMAGE_MODE_OTHER = 255
    }

    // the order of the bit fields in damage data
    public enum DamagePart : byte
    {
        /// <summary>
        /// Part n fills bits 3n to 3n+2 of the damage bit stream; PART_BRAKE_FL (2) uses bits 6 to
        /// 8, crossing from byte 0 into byte 1.
        /// </summary>
        PART_ENGINE,
        PART_GEARBOX,
        PART_BRAKE_FL,
        PART_BRAKE_FR,
        PART_BRAKE_RL,
        PART_BRAKE_RR,
        PART_SUSPENSION_FL,
        PART_SUSPENSION_FR,
        PART_SUSPENSION_RL,
        PART_SUSPENSION_RR,
        PART_TIRE_FL,
        PART_TIRE_FR,
        PART_TIRE_RL,
        PART_TIRE_RR,
        PART_HEADGASKET,
        PART_RADIATOR,
        PART_PISTONS,
        PART_TIREHUB_FL,
        PART_TIREHUB_FR,
        PART_TIREHUB_RL,
        PART_TIREHUB_RR,
        PART_OILPAN,
        PART_COOLANT,
        PART_OIL,
        PART_ENDBEARINGS,
        PART_HALFSHAFT_FL,
        PART_HALFSHAFT_FR,
        PART_HALFSHAFT_RL,
        PART_HALFSHAFT_RR,
        PART_RADIATORLEAK,
        PART_ARMOR_FL,
        PART_ARMOR_FR,
        PART_ARMOR_RL,
        PART_ARMOR_RR,
        PART_ARMOR_SL,
        PART_ARMOR_SR,
        PART_MISFIRE,
        /// <summary>
        /// Equals 37, so the parts use 111 of the 168 bits in 21 bytes (DAMAGE_PARTS_MAX 56 × 3).
        /// </summary>
        PART_COUNT
    }

    /// <summary>
    /// Bits 8 to 13 are unnamed; the countdown bits are 0x4000 and 0x8000, the top of the ushort.
    /// </summary>
    [Flags]
    public enum MarshalFlags : ushort
    {
        MARSHAL_FLAGS_GREEN = 1 << 0,
        MARSHAL_FLAGS_LASTLAP = 1 << 1,
        MARSHAL_FLAGS_FINISH = 1 << 2,
        MARSHAL_FLAGS_DQ = 1 << 3,
        MARSHAL_FLAGS_MEATBALL = 1 << 4,
        MARSHAL_FLAGS_WARNING = 1 << 5,
        MARSHAL_FLAGS_BLUE = 1 << 6,
        MARSHAL_FLAGS_WHITE = 1 << 7,
        MARSHAL_FLAGS_COUNTDOWN1 = 1 << 14,
        MARSHAL_FLAGS_COUNTDOWN2 = 1 << 15
    }

    /// <summary>
    /// The main packet plus six participant packet kinds, one per PacketParticipants struct.
    /// </summary>
    public enum PacketType : byte
    {
        PACKET_TYPE_MAIN,
        PACKET_TYPE_PARTICIPANTS_LEADERBOARD,
        PACKET_TYPE_PARTICIPANTS_TIMING,
        PACKET_TYPE_PARTICIPANTS_TIMING_SECTORS,
        PACKET_TYPE_PARTICIPANTS_MOTION,
        PACKET_TYPE_PARTICIPANTS_INFO,
        PACKET_TYPE_PARTICIPANTS_DAMAGE
    }

    /// <summary>
    /// Zero is STATUS_INVALID, so an all-zero byte reads as invalid, not unused.
    /// </summary>
    public enum ParticipantStatus : byte
    {
        STATUS_INVALID,
        STATUS_UNUSED,
        STATUS_RACING,
        STATUS_FINISH_SUCCESS,
        STATUS_FINISH_ELIMINATED,
        STATUS_DNF_DQ,
        STATUS_DNF_RETIRED,
        STATUS_DNF_TIMEOUT,
        STATUS_DNF_WRECKED,
        STATUS_POSE
    }

    public enum ParticipantTrackStatus : byte
    {
        TRACK_STATUS_NORMAL,
        TRACK_STATUS_OUT_OF_SECTORS,
        TRACK_STATUS_IN_WRONG_SECTORS,
        TRACK_STATUS_WRONG_DIRECTION
    }

    public enum ParticipantVisibility : byte
    {
        VISIBILITY_FULL,
        VISIBILITY_LIMITED
    }


    /// <summary>
    /// Each member is a distinct bit, so several can be set at once.
    /// </summary>
    public enum PlayerStatusFlags : ushort
    {
        PLAYER_STATUS_IN_RACE = 1 << 0,
        PLAYER_STATUS_CAR_DRIVABLE = 1 << 1,
        PLAYER_STATUS_PHYSICS_RUNNING = 1 << 2,
        PLAYER_STATUS_CONTROL_PLAYER = 1 << 3,
        PLAYER_STATUS_CONTROL_AI = 1 << 4
    }

    public enum GameMode : byte
    {
        GAME_MODE_BANGER,
        GAME_MODE_DEATHMATCH,
        GAME_MODE_LAST_MAN_STANDING,
        GAME_MODE_OTHER = 255
    }

    [Flags]
    public enum GameStatusFlags : byte
    {
        GAME_STATUS_PAUSED = 1 << 0,
        GAME_STATUS_REPLAY = 1 << 1,
        GAME_STATUS_SPECTATE = 1 << 2,
        GAME_STATUS_MULTIPLAYER_CLIENT = 1 << 3,
        GAME_STATUS_MULTIPLAYER_SERVER = 1 << 4,
        GAME_STATUS_IN_RACE = 1 << 5
    }

    public enum SessionStatus : byte
    {
        SESSION_STATUS_NONE,
        SESSION_STATUS_PRE_RACE,
        SESSION_STATUS_COUNTDOWN,
        SESSION_STATUS_RACING,
        SESSION_STATUS_ABANDONED,
        SESSION_STATUS_POST_RACE
    }

    /// <summary>
    /// Values 0 to 4 fit in the three bits each DamagePart gets.
    /// </summary>
    public enum DamageState : byte
    {
        STATE_OK,
        STATE_DAMAGED1,
        STATE_DAMAGED2,
        STATE_DAMAGED3,
        STATE_TERMINAL
    }

    public enum DrivelineType : byte
    {
        DRIVELINE_TYPE_FWD,
        DRIVELINE_TYPE_RWD,
        DRIVELINE_TYPE_AWD,
    }

    /// <summary>
    /// Bits 3 to 6 are unnamed; DANGER_TO_MANIFOLD is the top bit, 0x80.
    /// </summary>
    [Flags]
    public enum EngineFlags : byte
    {
        ENGINE_FLAGS_RUNNING = 0x1,
        ENGINE_FLAGS_STARTING = 0x2,
        ENGINE_FLAGS_MISFIRING = 0x4,
        ENGINE_FLAGS_DANGER_TO_MANIFOLD = 0b1000_0000
    }


    /// <summary>
    /// Seventeen codes, 0 to 16, separate from the eXpanSIM SurfaceType of the same name.
    /// </summary>
    public enum SurfaceType : byte
    {
        SURFACE_TYPE_DEFAULT,
        SURFACE_TYPE_NOCONTACT,
        SURFACE_TYPE_TARMAC,
        SURFACE_TYPE_CONCRETE,
        SURFACE_TYPE_GRAVEL,
        SURFACE_TYPE_DIRT,
        SURFACE_TYPE_MUD,
        SURFACE_TYPE_RUMBLE_LOFQ,
        SURFACE_TYPE_RUMBLE_HIFQ,
        SURFACE_TYPE_WATER,
        SURFACE_TYPE_METAL,
        SURFACE_TYPE_WOOD,
        SURFACE_TYPE_SAND,
        SURFACE_TYPE_ROCKS,
        SURFACE_TYPE_FOLIAGE,
        SURFACE_TYPE_SLOWDOWN,
        SURFACE_TYPE_SNOW
    }

    /// <summary>
    /// Order is front-left, front-right, rear-left, rear-right; TIRE_LOCATION_COUNT is 4 and sizes
    /// CarFull.tires and CarChassis.cornerWeights.
    /// </summary>
    public enum TireLocation : byte
    {
        TIRE_LOCATION_FL,
        TIRE_LOCATION_FR,
        TIRE_LOCATION_RL,
        TIRE_LOCATION_RR,
        TIRE_LOCATION_COUNT
    }

    [Flags]
    public enum InputFlags : byte
    {
        INPUT_FLAGS_FFB_ENABLED = 0x1
    }
}
