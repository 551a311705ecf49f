/*
 * Gives the race position of the opponent picked by the base class as text, or null when there is
 * no opponent or no positive position.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentPositionText : LeaderboardOpponentTextBase
    {
        [JsonIgnore]
        [Browsable(false)]
        public override string DesignerText => "1";

        public override string GetValue(GameReaderCommon.StatusDataBase newdata)
        {
            var opponent = this.GetOpponent(newdata);
            // The early return skips the flag update, so IsPlayer stays as the previous read set
            // it.
            if (opponent == null)
                return null;

            this.IsPlayer = opponent?.IsPlayer ?? false;

            return ((opponent?.Position ?? 0) <= 0) ? null : (opponent?.Position ?? 0).ToString();
        }

        [Browsable(false)] public override string ComponentTypeName => "Opponent Race position";
    }
}
