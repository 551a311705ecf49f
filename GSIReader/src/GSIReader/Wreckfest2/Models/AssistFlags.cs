using System;
using System.Numerics;
using TaltaZa;

namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Car-assist activity flags: ABS, TCS and ESC, one bit each.
    /// </summary>
    [Flags]
    public enum AssistFlags : byte
    {
        /// <summary>
        /// Flags combine, so several assists can be active at once; test each bit with a mask
        /// rather than comparing the whole value.
        /// </summary>
        ASSIST_FLAGS_ABS_ACTIVE = 1 << 0,  // bit 0
        ASSIST_FLAGS_TCS_ACTIVE = 1 << 1,  // bit 1
        ASSIST_FLAGS_ESC_ACTIVE = 1 << 2,  // bit 2
    }
}
