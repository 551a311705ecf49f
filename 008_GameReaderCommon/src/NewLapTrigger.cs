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
    }

    public static class NewLapTriggerExtensions
    {
        public static bool IsSet(this NewLapTrigger self, NewLapTrigger flag)
        {
            // True only when every bit of flag is set in self, so a combined flag needs all its
            // parts.
            return (self & flag) == flag;
        }
    }
}
