/*
 * Turns raw ushort ids into IndicatorID and EventID values. Ids at or past each bound map to that
 * enum's UNKNOWN, and smaller ids are cast directly, so 9 gives EventID.GUN_FIRE and 20 gives
 * EventID.UNKNOWN.
 */
namespace GSIReader.IL2.Models
{
    public static class IndicatorIDExtensions
    {
        public static IndicatorID ToIndicatorID(this ushort id)
        {
            if(id >= 13)
                return IndicatorID.UNKNOWN;
            return (IndicatorID)id;
        }
    }

    public static class EventIDExtensions
    {
        public static EventID ToEventID(this ushort id)
        {
            if (id >= 15)
                return EventID.UNKNOWN;
            return (EventID)id;
        }
    }
}
