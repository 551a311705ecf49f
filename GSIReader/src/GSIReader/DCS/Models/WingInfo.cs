/*
 * Holds one wingman entry from the telemetry packet; with no JsonProperty attributes,
 * Newtonsoft.Json binds each JSON key by matching the field name.
 */
namespace GSIReader.DCS.Models
{
    public class WingInfo
    {
        public int current_target;
        public string current_task;
        public int ordered_target;
        public string ordered_task;
        public int wingmen_id;
        public PositionAsMatrix wingmen_position;
    }
}
