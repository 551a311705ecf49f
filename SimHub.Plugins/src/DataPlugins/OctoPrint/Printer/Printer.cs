/*
 * Data shape for /api/printer: only the temperature block is mapped, with actual, target and
 * offset for the bed and three tools, and the plugin reads bed and tool0.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.Printer
{
    [Api("/api/printer")]
    public class Result : ResultBase
    {
        public Temps temperature { get; set; }
    }
    public class Temps
    {
        public TemperatureStatus bed { get; set; }
        public TemperatureStatus tool2 { get; set; }
        public TemperatureStatus tool1 { get; set; }
        public TemperatureStatus tool0 { get; set; }
    }

    public class TemperatureStatus
    {
        public float? actual { get; set; }
        public float? target { get; set; }
        public int? offset { get; set; }
    }
}
