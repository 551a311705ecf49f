// Stand-in for Dota2GSI's GameState (outside library, not served): one posted JSON document, split
// into the nodes the readers read.
using Dota2GSI.Nodes;
using Newtonsoft.Json.Linq;

namespace Dota2GSI
{
    public class GameState
    {
        private readonly JObject data;

        /// <summary>
        /// Only seven nodes are built here; the library's GameState also has Buildings, Draft and
        /// more.
        /// </summary>
        public GameState(string json)
        {
            data = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
            Provider = new Provider(Section("provider"));
            Map = new Map(Section("map"));
            Player = new Player(Section("player"));
            Hero = new Hero(Section("hero"));
            Abilities = new Abilities(Section("abilities"));
            Items = new Items(Section("items"));
            Auth = new Auth(Section("auth"));
        }

        private string Section(string name) => data[name]?.ToString() ?? "";

        public Provider Provider { get; }
        public Map Map { get; }
        public Player Player { get; }
        public Hero Hero { get; }
        public Abilities Abilities { get; }
        public Items Items { get; }
        public Auth Auth { get; }
    }
}
