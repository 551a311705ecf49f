/*
 * Links a drawable item instance to its source id, serialized as "Sid", and a child template
 * instance uid.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.Web
{
    public class RegisteredComponentMetadata
    {
        [JsonProperty("Sid")]
        public int SourceId { get; set; }
        public string ChildTemplateInstanceUid { get; set; }
        public DrawableItem Instance { get; set; }
    }
}
