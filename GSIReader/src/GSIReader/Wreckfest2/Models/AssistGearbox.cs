using TaltaZa;

namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Transmission assist state, one value of 0/1/2.
    /// </summary>
    public enum AssistGearbox : byte
    {
        /// <summary>
        /// Values come from declaration order, so inserting a member shifts every later byte value
        /// read from telemetry.
        /// </summary>
        ASSIST_GEARBOX_AUTO,               // 0: automatic gearbox
        ASSIST_GEARBOX_MANUAL,             // 1: manual
        ASSIST_GEARBOX_MANUAL_WITH_CLUTCH, // 2: manual with clutch
    }
}
