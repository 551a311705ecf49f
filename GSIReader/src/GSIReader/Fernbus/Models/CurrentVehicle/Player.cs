/*
 * JSON model of the /Player response: mode, current vehicle, position, rotation, and geolocation
 * both as an object and as a raw number array.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Player
    {
        public string Mode { get; set; }
        public string CurrentVehicle { get; set; }
        public Location Location { get; set; }
        public Rotation Rotation { get; set; }
        public GeoLocation GeoLocationNew { get; set; }
        public double[] GeoLocation { get; set; }
    }
}
