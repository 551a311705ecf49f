/*
 * JSON model of a two-axis integer size, used for Map.WorldSize.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Size
    {
        public long X { get; set; }
        public long Y { get; set; }
    }
}
