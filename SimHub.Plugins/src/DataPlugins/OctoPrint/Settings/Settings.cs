/*
 * Data shapes for sections of the OctoPrint settings JSON: webcam, printer geometry and speeds,
 * temperature presets, appearance, feature flags, system actions, API, Cura, serial, folders and
 * terminal filters. Every member is a reference or nullable type, so a member missing from the
 * JSON stays null instead of taking a default.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.Settings
{
    public class Webcam
    {
        public string streamUrl { get; set; }
        public bool? watermark { get; set; }
        public bool? flipV { get; set; }
        public string bitrate { get; set; }
        public string snapshotUrl { get; set; }
        public bool? flipH { get; set; }
        public string ffmpegPath { get; set; }
    }
    public class Printer
    {
        public int? movementSpeedZ { get; set; }
        public Extruderoffset[] extruderOffsets { get; set; }
        public int? movementSpeedX { get; set; }
        public int? movementSpeedY { get; set; }
        /// <summary>
        /// Elements stay untyped, as object.
        /// </summary>
        public object[] invertAxes { get; set; }
        public int? numExtruders { get; set; }
        public int? movementSpeedE { get; set; }
        public Beddimensions bedDimensions { get; set; }
    }

    public class Beddimensions
    {
        public float? y { get; set; }
        public float? x { get; set; }
    }

    public class Extruderoffset
    {
        public float? y { get; set; }
        public float? x { get; set; }
    }

    public class Temperature
    {
        /// <summary>
        /// Each preset pairs a name with bed and extruder targets as whole numbers.
        /// </summary>
        public Profile[] profiles { get; set; }
    }

    public class Profile
    {
        public string name { get; set; }
        public int? bed { get; set; }
        public int? extruder { get; set; }
    }

    public class Appearance
    {
        public string color { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Each flag has three states: true, false, or null when absent.
    /// </summary>
    public class Feature
    {
        public bool? gcodeViewer { get; set; }
        public bool? swallowOkAfterResend { get; set; }
        public bool? waitForStart { get; set; }
        public bool? sdAlwaysAvailable { get; set; }
        public bool? temperatureGraph { get; set; }
        public bool? repetierTargetTemp { get; set; }
        public bool? alwaysSendChecksum { get; set; }
        public bool? sdSupport { get; set; }
    }

    /// <summary>
    /// Inside this namespace the plain name System means this class, so framework types used here
    /// need a global:: qualifier.
    /// </summary>
    public class System
    {
        public object events { get; set; }
        /// <summary>
        /// Action here is the class below, not the framework delegate.
        /// </summary>
        public Action[] actions { get; set; }
    }

    public class Action
    {
        public string action { get; set; }
        public string command { get; set; }
        public string name { get; set; }
        public string confirm { get; set; }
    }

    public class Api
    {
        public bool? enabled { get; set; }
        public string key { get; set; }
    }

    public class Cura
    {
        public string path { get; set; }
        public string config { get; set; }
        public bool? enabled { get; set; }
    }

    public class Serial
    {
        /// <summary>
        /// The timeouts are float, so fractional values are kept.
        /// </summary>
        public float? timeoutConnection { get; set; }
        /// <summary>
        /// Left as object rather than a number, unlike baudrateOptions, which is int[].
        /// </summary>
        public object baudrate { get; set; }
        public float? timeoutSdStatus { get; set; }
        public string[] portOptions { get; set; }
        public string port { get; set; }
        public bool? autoconnect { get; set; }
        public bool? log { get; set; }
        public float? timeoutDetection { get; set; }
        public float? timeoutTemperature { get; set; }
        public float? timeoutCommunication { get; set; }
        public int[] baudrateOptions { get; set; }
    }

    public class Folder
    {
        public string logs { get; set; }
        public string timelapse { get; set; }
        public string uploads { get; set; }
        public string timelapseTmp { get; set; }
    }

    public class Terminalfilter
    {
        /// <summary>
        /// Kept as raw pattern text; nothing here compiles it.
        /// </summary>
        public string regex { get; set; }
        public string name { get; set; }
    }
}
