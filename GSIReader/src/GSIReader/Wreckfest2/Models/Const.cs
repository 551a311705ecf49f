/*
 * Array lengths and limits shared by the Wreckfest2 structs as their SizeConst values.
 */
namespace GSIReader.Wreckfest2.Models
{
    public static class Const
    {
        public const uint PINO_SIGNATURE = 1_869_769_584;
        /// <summary>
        /// Taken from the enum's trailing count member: 2 for axles, and 4 for tires below.
        /// </summary>
        public const int AXLE_LOCATION_COUNT = (int)AxleLocation.AXLE_LOCATION_COUNT;
        public const int TIRE_LOCATION_COUNT = (int)TireLocation.TIRE_LOCATION_COUNT;
        public const int DAMAGE_PARTS_MAX = 56;
        public const int DAMAGE_BITS_PER_PART = 3; // byte-unaligned
        /// <summary>
        /// 56 parts × 3 bits = 168 bits = 21 bytes, so part fields straddle byte boundaries.
        /// </summary>
        public const int DAMAGE_BYTES_PER_PARTICIPANT = 21;
        public const int PARTICIPANTS_MAX = 36;
        public const int TRACK_ID_LENGTH_MAX = 64;
        public const int TRACK_NAME_LENGTH_MAX = 96;
        public const int CAR_ID_LENGTH_MAX = 64;
        public const int CAR_NAME_LENGTH_MAX = 96;
        public const int PLAYER_NAME_LENGTH_MAX = 24;
    }
}
