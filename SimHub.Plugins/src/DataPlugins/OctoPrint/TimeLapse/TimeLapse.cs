/*
 * Data shape for /api/timelapse: untyped file entries plus the configured type as text.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.TimeLapse
{
    [Api("/api/timelapse")]
    public class Result : ResultBase
    {
        public object[] files { get; set; }

        public Config config { get; set; }
    }

    public class Config
    {
        public string type { get; set; }
    }

}
