/*
 * Data shapes for /api/logs: a list of log files with date, size, and download and resource links,
 * plus free space as a long.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.Logs
{
    [Api("/api/logs")]
    public class Result : ResultBase
    {
        public File[] files { get; set; }

        public long free { get; set; }
    }

    public class File
    {
        public int? date { get; set; }

        public Refs refs { get; set; }

        public string name { get; set; }

        public int? size { get; set; }
    }

    public class Refs
    {
        public string download { get; set; }

        public string resource { get; set; }
    }

}
