/*
 * Converts the split timing fields of lap records into whole milliseconds, each method adding the
 * milliseconds part to the minutes part times 60,000. LapData gets sector 1, sector 2 and the two
 * gaps; LapHistoryData gets all three sectors.
 */
namespace LorvoTro.F12026.Packets
{
    public static class LapDataExtensions
    {
        /// <summary>
        /// Example: a minutes part of 1 and a milliseconds part of 23456 give 23456 + 60000 =
        /// 83456. The sum is computed in int arithmetic.
        /// </summary>
        public static int m_sector1TimeInMS(this LapData lap)
        {
            return lap.m_sector1TimeMSPart + lap.m_sector1TimeMinutesPart * 60 * 1000;
        }
        public static int m_sector2TimeInMS(this LapData lap)
        {
            return lap.m_sector2TimeMSPart + lap.m_sector2TimeMinutesPart * 60 * 1000;
        }
        public static int m_deltaToRaceLeaderInMS(this LapData lap)
        {
            return lap.m_deltaToRaceLeaderMSPart + lap.m_deltaToRaceLeaderMinutesPart * 60 * 1000;
        }
        public static int m_deltaToCarInFrontInMS(this LapData lap)
        {
            return lap.m_deltaToCarInFrontMSPart + lap.m_deltaToCarInFrontMinutesPart * 60 * 1000;
        }
    }
    public static class LapHistoryDataExtensions
    {
        public static int m_sector1TimeInMS(this LapHistoryData lap)
        {
            return lap.m_sector1TimeMSPart + lap.m_sector1TimeMinutesPart * 60 * 1000;
        }
        public static int m_sector2TimeInMS(this LapHistoryData lap)
        {
            return lap.m_sector2TimeMSPart + lap.m_sector2TimeMinutesPart * 60 * 1000;
        }
        public static int m_sector3TimeInMS(this LapHistoryData lap)
        {
            return lap.m_sector3TimeMSPart + lap.m_sector3TimeMinutesPart * 60 * 1000;
        }
    }
}
