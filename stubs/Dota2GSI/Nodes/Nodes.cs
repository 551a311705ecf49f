// Stand-in for Dota2GSI's node classes (outside library, not served): one node per section of the
// posted JSON; the readers hand the nodes on and read none of their values.
namespace Dota2GSI.Nodes
{
    public class Node
    {
        internal Node(string json)
        {
        }
    }

    public class Provider : Node
    {
        public Provider() : base("") { }
        internal Provider(string json) : base(json) { }
    }

    public class Map : Node
    {
        public Map() : base("") { }
        internal Map(string json) : base(json) { }
    }

    public class Player : Node
    {
        public Player() : base("") { }
        internal Player(string json) : base(json) { }
    }

    public class Abilities : Node
    {
        public Abilities() : base("") { }
        internal Abilities(string json) : base(json) { }
    }

    public class Hero : Node
    {
        public Hero(string json) : base(json) { }
    }

    public class Items : Node
    {
        public Items(string json) : base(json) { }
    }

    public class Auth : Node
    {
        public Auth(string json) : base(json) { }
    }
}
