using TaltaZa;

namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Axle order: index 0 is the front axle.
    /// </summary>
    public enum AxleLocation : byte
    {
        AXLE_LOCATION_FRONT,
        AXLE_LOCATION_REAR,
        /// <summary>
        /// Not an axle: it equals the axle count, 2, for sizing per-axle arrays.
        /// </summary>
        AXLE_LOCATION_COUNT
    }
}
