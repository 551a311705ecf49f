/*
 * Data shapes for the JSON from the /api/connection endpoint; Reader takes that path from the Api
 * attribute on Result and fills these types from the response body.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint.Connection
{
    [Api("/api/connection")]
    public class Result : ResultBase
    {
        public Current current { get; set; }

        public Options options { get; set; }
    }

    public class Current
    {
        /// <summary>
        /// Nullable, so the value stays null when the member is missing from the JSON.
        /// </summary>
        public int? baudrate { get; set; }

        public string state { get; set; }

        public string port { get; set; }
    }

    public class Options
    {
        public string portPreference { get; set; }

        public bool? autoconnect { get; set; }

        public int[] baudrates { get; set; }

        public string[] ports { get; set; }

        public string baudratePreference { get; set; }
    }
}
