/*
 * Data shapes for /api/state, which combines printer state flags, per-heater temperatures,
 * progress, current Z height and the job in one response. The types match those in the Job and
 * Printer namespaces in shape but are separate classes, so values must be copied to move between
 * them.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.State
{
    [Api("/api/state")]
    public class Result : ResultBase
    {
        public State state { get; set; }

        public Temperatures temperatures { get; set; }

        public Offsets offsets { get; set; }

        public Progress progress { get; set; }

        /// <summary>
        /// Nullable, so a missing Z height is not read as 0.
        /// </summary>
        public float? currentZ { get; set; }

        public Job job { get; set; }
    }

    public class State
    {
        /// <summary>
        /// A numeric state code, alongside its text in stateString.
        /// </summary>
        public int? state { get; set; }

        public string stateString { get; set; }

        public Flags flags { get; set; }
    }

    /// <summary>
    /// Each flag stays null when absent, so callers can tell a missing flag from false.
    /// </summary>
    public class Flags
    {
        public bool? operational { get; set; }

        public bool? paused { get; set; }

        public bool? printing { get; set; }

        public bool? sdReady { get; set; }

        public bool? error { get; set; }

        public bool? ready { get; set; }

        public bool? closedOrError { get; set; }
    }

    /// <summary>
    /// The bed and each tool have their own class, each with identical actual, target and offset
    /// members.
    /// </summary>
    public class Temperatures
    {
        public Bed bed { get; set; }

        public Tool2 tool2 { get; set; }

        public Tool1 tool1 { get; set; }

        public Tool0 tool0 { get; set; }
    }

    public class Bed
    {
        public float? actual { get; set; }

        public float? target { get; set; }

        public int? offset { get; set; }
    }

    public class Tool2
    {
        public float? actual { get; set; }

        public float? target { get; set; }

        public int? offset { get; set; }
    }

    public class Tool1
    {
        public float? actual { get; set; }

        public float? target { get; set; }

        public int? offset { get; set; }
    }

    public class Tool0
    {
        public float? actual { get; set; }

        public float? target { get; set; }

        public int? offset { get; set; }
    }

    /// <summary>
    /// Has no members, so any offsets in the JSON are dropped on read.
    /// </summary>
    public class Offsets
    {
    }

    public class Progress
    {
        public float? completion { get; set; }

        public int? printTime { get; set; }

        public int? filepos { get; set; }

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
        /// <summary>
        /// Only tool0 is mapped; filament data for other tools is ignored.
        /// </summary>
        public Tool01 tool0 { get; set; }
    }

    public class Tool01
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
