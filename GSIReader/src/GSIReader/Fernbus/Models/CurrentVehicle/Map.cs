/*
 * JSON model of map names, world size and scale, and a time-lapse value.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Map
    {
        public string MapName { get; set; }
        public string MapDisplayName { get; set; }
        public Size WorldSize { get; set; }
        public double WorldScale { get; set; }
        public double TimeLapse { get; set; }
    }
}
