// Written for the data plugins: where the lap tracker sends a shared track map; no file declared it.
namespace SimHub.Plugins
{
    public static partial class Configuration
    {
        /// <summary>
        /// Address that PersistantTrackerHelpers.ShareMapLayout posts a map to; unset, nothing is sent (the upload fails and is logged).
        /// </summary>
        public static string SubmitMapUrl { get; set; }
    }
}
