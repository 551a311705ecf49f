using TaltaZa;

namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// ABS/TCS/ESC strength level, one value of 0/1/2.
    /// </summary>
    public enum AssistLevel : byte
    {
        /// <summary>
        /// Declaration order fixes the byte values 0 to 2; reordering changes their meaning.
        /// </summary>
        ASSIST_LEVEL_OFF,   // 0
        ASSIST_LEVEL_HALF,  // 1
        ASSIST_LEVEL_FULL,  // 2
    }
}
