/*
 * JSON model pairing X/Y coordinates with longitude and latitude, used by Player and Stop.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class GeoLocation
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }
}
