/*
 * Gives the current lap of the opponent picked by the base class as text, and shows lap 1 until a
 * positive lap count arrives.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentCurrentLapText : LeaderboardOpponentTextBase
    {
        [JsonIgnore]
        [Browsable(false)]
        public override string DesignerText => "1";

        public override string GetValue(GameReaderCommon.StatusDataBase newdata)
        {
            var opponent = this.GetOpponent(newdata);
            // Returns before the player flag is touched, so with no opponent IsPlayer keeps its
            // previous value.
            if (opponent == null)
                return null;

            this.IsPlayer = opponent?.IsPlayer ?? false;

            return ((opponent?.CurrentLap ?? 0) <= 0) ? "1" : (opponent?.CurrentLap ?? 0).ToString();
        }

        [Browsable(false)] public override string ComponentTypeName => "Opponent Current Lap";
    }
}
