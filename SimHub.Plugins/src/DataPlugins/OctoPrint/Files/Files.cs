/*
 * Data shapes for the /api/files listing: each File carries print counts, download and resource
 * links, and G-code analysis with filament use, and members missing from the JSON stay null.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.Files
{
    [Api("/api/files")]
    public class Result : ResultBase
    {
        public File[] files { get; set; }

        /// <summary>
        /// Held as long rather than int, so large free-space figures still fit.
        /// </summary>
        public long free { get; set; }
    }

    public class File
    {
        public string origin { get; set; }

        public Prints prints { get; set; }

        public string name { get; set; }

        public Refs refs { get; set; }

        public Gcodeanalysis gcodeAnalysis { get; set; }

        public int? date { get; set; }

        public int? size { get; set; }
    }

    public class Prints
    {
        public int? failure { get; set; }

        public Last last { get; set; }

        public int? success { get; set; }
    }

    public class Last
    {
        public float? date { get; set; }

        public bool? success { get; set; }
    }

    public class Refs
    {
        public string download { get; set; }

        public string resource { get; set; }
    }

    public class Gcodeanalysis
    {
        public float? estimatedPrintTime { get; set; }

        public Filament filament { get; set; }
    }

    public class Filament
    {
        /// <summary>
        /// Only the tool0 entry is mapped; other tool keys in the JSON are ignored on read.
        /// </summary>
        public Tool0 tool0 { get; set; }
    }

    public class Tool0
    {
        public float? volume { get; set; }

        public float? length { get; set; }
    }
}
