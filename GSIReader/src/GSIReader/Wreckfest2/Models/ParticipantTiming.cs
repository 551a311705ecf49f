using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 16 bytes

    /// <summary>
    /// Lap times of one participant, in milliseconds, and the progress along the lap from 0 to 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantTiming
    {
        public int lapTimeCurrent;                                  // 00..03

        public int lapTimeLast;                                     // 04..07

        public int lapTimeBest;                                     // 08..0B

        public float lapProgress;                                   // 0C..0F
    }
}
