/*
 * JSON model of a 3D position; FernbusReader.Distance measures between two of them.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Location
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
