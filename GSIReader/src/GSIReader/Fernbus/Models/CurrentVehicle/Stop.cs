/*
 * A struct, so default entries in Mission.Stops are zeroed values rather than null references. It
 * holds names, arrival and departure times as strings, boarding counts and a geolocation.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public struct Stop
    {
        public string StopName { get; set; }
        public string GroupName { get; set; }
        public string ArrivalTime { get; set; }
        public string DepartureTime { get; set; }
        public long BoardingPeopleCount { get; set; }
        public long DeboardingPeopleCount { get; set; }
        public GeoLocation GeoLocation { get; set; }
    }
}
