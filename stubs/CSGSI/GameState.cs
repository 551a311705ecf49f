// Stand-in for CSGSI's GameState (outside library, not served): one posted JSON document, split
// into the nodes the readers read.
using CSGSI.Nodes;
using Newtonsoft.Json.Linq;

namespace CSGSI
{
    public class GameState
    {
        private readonly JObject data;

        public GameState(string json)
        {
            data = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
            Provider = new ProviderNode(Section("provider"));
            Map = new MapNode(Section("map"));
            Round = new RoundNode(Section("round"));
            Player = new PlayerNode(Section("player"));
            AllPlayers = new AllPlayersNode(Section("allplayers"));
            Auth = new AuthNode(Section("auth"));
            PhaseCountdowns = new PhaseCountdownsNode(Section("phase_countdowns"));
        }

        private string Section(string name) => data[name]?.ToString() ?? "";

        public ProviderNode Provider { get; }
        public MapNode Map { get; }
        public RoundNode Round { get; }
        public PlayerNode Player { get; }
        public AllPlayersNode AllPlayers { get; }
        public AuthNode Auth { get; }
        public PhaseCountdownsNode PhaseCountdowns { get; }
    }
}
