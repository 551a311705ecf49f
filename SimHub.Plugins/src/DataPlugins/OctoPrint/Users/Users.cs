/*
 * Data shape for /api/users, with the same untyped files and config type as timelapse.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.Users
{
    [Api("/api/users")]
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
