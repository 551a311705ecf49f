// Stand-in for CSGSI's node classes (outside library, not served): each node wraps one section of
// the posted JSON and reads the values the readers use.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CSGSI.Nodes
{
    public class NodeBase
    {
        protected readonly JObject _Data;

        internal NodeBase(string json)
        {
            _Data = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }

        protected string GetString(string name) => _Data[name]?.Type == JTokenType.Object ? null : (string)_Data[name];

        protected int GetInt32(string name)
        {
            var token = _Data[name];
            return token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) ? (int)token : -1;
        }
    }

    public class ProviderNode : NodeBase
    {
        public ProviderNode(string json) : base(json) { }
    }

    public class MapNode : NodeBase
    {
        public MapNode(string json) : base(json) { }
    }

    public class AuthNode : NodeBase
    {
        public AuthNode(string json) : base(json) { }
    }

    public class AllPlayersNode : NodeBase
    {
        public AllPlayersNode(string json) : base(json) { }
    }

    public class PhaseCountdownsNode : NodeBase
    {
        public PhaseCountdownsNode(string json) : base(json) { }
    }

    public enum BombState
    {
        Undefined = -1,
        Planted,
        Exploded,
        Defused
    }

    public class RoundNode : NodeBase
    {
        /// <summary>
        /// The "bomb" value, Undefined when missing or unknown.
        /// </summary>
        public BombState Bomb { get; }

        public RoundNode(string json) : base(json)
        {
            Bomb = Enum.TryParse(GetString("bomb"), true, out BombState bomb) ? bomb : BombState.Undefined;
        }
    }

    public class PlayerNode : NodeBase
    {
        public PlayerStateNode State { get; }
        public WeaponsNode Weapons { get; }

        public PlayerNode(string json) : base(json)
        {
            State = new PlayerStateNode(_Data["state"]?.ToString() ?? "");
            Weapons = new WeaponsNode(_Data["weapons"]?.ToString() ?? "");
        }
    }

    public class PlayerStateNode : NodeBase
    {
        public int RoundKills { get; }

        public PlayerStateNode(string json) : base(json)
        {
            RoundKills = GetInt32("round_kills");
        }
    }

    public class WeaponsNode : NodeBase
    {
        /// <summary>
        /// The weapons in the order the game lists them (weapon_0, weapon_1, ...).
        /// </summary>
        public List<WeaponNode> _weapons = new List<WeaponNode>();

        /// <summary>
        /// The weapon whose state is "active", or null.
        /// </summary>
        public WeaponNode ActiveWeapon
        {
            get
            {
                foreach (var weapon in _weapons)
                {
                    if (weapon.State == "active") return weapon;
                }
                return null;
            }
        }

        public WeaponsNode(string json) : base(json)
        {
            foreach (var property in _Data.Properties())
            {
                if (property.Value.Type == JTokenType.Object)
                {
                    _weapons.Add(new WeaponNode(property.Value.ToString()));
                }
            }
        }
    }

    public class WeaponNode : NodeBase
    {
        public string Name { get; }
        /// <summary>
        /// Here the state is a plain string, matched against "active" in ActiveWeapon. CSGSI
        /// exposes a WeaponState enum instead.
        /// </summary>
        public string State { get; }
        public int AmmoClip { get; }

        public WeaponNode(string json) : base(json)
        {
            Name = GetString("name") ?? "";
            State = GetString("state") ?? "";
            AmmoClip = GetInt32("ammo_clip");
        }
    }
}
