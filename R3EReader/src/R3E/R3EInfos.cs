using System.Collections.Generic;
using Newtonsoft.Json;

namespace RREReader.QuickType
{
    /// <summary>
    /// The game's GameData\General\r3e-data.json: names of the classes, cars and teams that the
    /// shared memory names by id, keyed by id as text.
    /// </summary>
    public partial class R3EInfos
    {
        [JsonProperty("classes")]
        public Dictionary<string, Class> Classes { get; set; } = new Dictionary<string, Class>();

        [JsonProperty("cars")]
        public Dictionary<string, PurpleCar> Cars { get; set; } = new Dictionary<string, PurpleCar>();

        [JsonProperty("teams")]
        public Dictionary<string, Team> Teams { get; set; } = new Dictionary<string, Team>();

        public static R3EInfos FromJson(string json) => JsonConvert.DeserializeObject<R3EInfos>(json);
    }

    public partial class Class
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
    }

    public partial class PurpleCar
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
    }

    public partial class Team
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
    }
}
