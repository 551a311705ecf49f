/*
 * Shows the car number of the opponent picked by the base class, with a "#" set as the text before
 * the value.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentCarNumberText : LeaderboardOpponentTextBase
    {
        public LeaderboardOpponentCarNumberText()
        {
            // Assigned at construction, so each new instance starts with "#" as its
            // TextBeforeValue.
            this.TextBeforeValue = "#";
        }

        [JsonIgnore]
        [Browsable(false)]
        public override string DesignerText => "99";

        public override string GetValue(GameReaderCommon.StatusDataBase newdata)
        {
            GameReaderCommon.Opponent opponent = this.GetOpponent(newdata);
            this.IsPlayer = opponent?.IsPlayer ?? false;


            // Null when no opponent is found.
            return opponent?.CarNumber;
        }

        [Browsable(false)] public override string ComponentTypeName => "Opponent car number";
    }
}
