/*
 * Data shapes for /api/job: the current file, its estimated time and filament use, and progress;
 * the plugin reads file.name, progress.completion and progress.printTimeLeft from here.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.Job
{
    [Api("/api/job")]
    public class Result : ResultBase
    {
        public Progress progress { get; set; }

        public Job job { get; set; }

        public string state { get; set; }
    }

    public class Progress
    {
        public float? completion { get; set; }

        public int? printTime { get; set; }

        public int? filepos { get; set; }

        /// <summary>
        /// The plugin reads this as whole seconds and turns null into zero; for example, 90 gives
        /// 00:01:30 left.
        /// </summary>
        public int? printTimeLeft { get; set; }
    }

    public class Job
    {
        public float? estimatedPrintTime { get; set; }

        public Filament filament { get; set; }

        public File file { get; set; }
    }

    public class Filament
    {
        public Tool0 tool0 { get; set; }
    }

    public class Tool0
    {
        public float? volume { get; set; }

        public float? length { get; set; }
    }

    public class File
    {
        public string origin { get; set; }

        public int? date { get; set; }

        public string name { get; set; }

        public int? size { get; set; }
    }
}
