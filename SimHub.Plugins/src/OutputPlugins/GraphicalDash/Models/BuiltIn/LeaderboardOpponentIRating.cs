/*
 * Gives the iRacing iRating of the opponent picked by the base class as text, and updates the
 * player flag on each read.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentIRating : LeaderboardOpponentTextBase
    {
        [JsonIgnore]
        [Browsable(false)]
        public override string DesignerText => "1000";

        public override string GetValue(GameReaderCommon.StatusDataBase newdata)
        {
            GameReaderCommon.Opponent opponent = this.GetOpponent(newdata);
            this.IsPlayer = opponent?.IsPlayer ?? false;
            // Null only when no opponent is found; otherwise the rating is converted with
            // ToString, whatever its value.
            return opponent == null ? null : opponent.IRacing_IRating.ToString();
        }

        public override string ComponentTypeName => "Opponent IRating";
    }
}
