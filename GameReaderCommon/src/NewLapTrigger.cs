/*
 * Defines independent bit flags for events that can mark a new lap, plus a test for whether given
 * flags are all set.
 */
using System;

namespace GameReaderCommon
{
    [Flags]
    public enum NewLapTrigger
    {
        NewLapCountArrived = 0b_0000_0001,
        PitstopOut = 0b_0000_0010,
        SectorOneCrossed = 0b_0000_0100,
        IgnoreSessionCheck = 0b_0000_1000,
        LapTime = 0b_0001_0000,
        LapNumber = 0b_0010_0000,
        LapZeroTimerStart = 0b_0100_0000,
        LapZeroTimerRestart = 0b_1000_0000,
        ExternalTrigger = 0b_1_0000_0000,
    }

    public static class NewLapTriggerExtensions
    {
        /// <summary>
        /// True only if every bit of flag is set in self, so a combined flag needs all its bits and
        /// a zero flag always passes.
        /// </summary>
        public static bool IsSet(this NewLapTrigger self, NewLapTrigger flag)
        {
            return (self & flag) == flag;
        }
    }
}
