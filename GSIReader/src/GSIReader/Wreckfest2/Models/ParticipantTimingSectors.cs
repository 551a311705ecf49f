using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 24 bytes

    /// <summary>
    /// Split times of the first two sectors of one participant, in milliseconds; the third sector
    /// is the lap time minus both.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantTimingSectors
    {
        public int sectorTimeCurrentLap1;                           // 00..03

        public int sectorTimeCurrentLap2;                           // 04..07

        public int sectorTimeLastLap1;                              // 08..0B

        public int sectorTimeLastLap2;                              // 0C..0F

        public int sectorTimeBestLap1;                              // 10..13

        public int sectorTimeBestLap2;                              // 14..17
    }
}
