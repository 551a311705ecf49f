// Stands in for the bridge, group and light models of Q42.HueApi (Q42.HueApi.Models.*): the fields of the bridge's
// JSON answers that the parts read.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Q42.HueApi.Models.Bridge
{
    /// <summary>A bridge found on the network.</summary>
    public class LocatedBridge
    {
        public string BridgeId { get; set; }

        public string IpAddress { get; set; }
    }

    /// <summary>The user name and streaming key that the bridge gives when its link button is pressed.</summary>
    public class RegisterEntertainmentResult
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("clientkey")]
        public string StreamingClientKey { get; set; }
    }
}

namespace Q42.HueApi.Models.Groups
{
    /// <summary>A group of lights on the bridge; entertainment groups carry the place of each light.</summary>
    public class Group
    {
        [JsonIgnore]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("lights")]
        public List<string> Lights { get; set; } = new List<string>();

        /// <summary>Light id to its x, y, z place in the room.</summary>
        [JsonProperty("locations")]
        public Dictionary<string, List<double>> Locations { get; set; } = new Dictionary<string, List<double>>();
    }
}

namespace Q42.HueApi.Models
{
    public class Light
    {
        [JsonIgnore]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

namespace Q42.HueApi.StatusCodes
{
    /// <summary>An error entry of a bridge answer ([{"error":{...}}]).</summary>
    public class HueError
    {
        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
