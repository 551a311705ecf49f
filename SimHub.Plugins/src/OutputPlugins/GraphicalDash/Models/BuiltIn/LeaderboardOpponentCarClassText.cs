/*
 * Gives the car class text of the opponent picked by the base class, and updates the player flag
 * on each read.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentCarClassText : LeaderboardOpponentTextBase
    {
        [JsonIgnore]
        [Browsable(false)]
        public override string DesignerText => "Car Class";

        public override string GetValue(GameReaderCommon.StatusDataBase newdata)
        {
            GameReaderCommon.Opponent opponent = this.GetOpponent(newdata);
            // With no opponent the flag falls back to false, and the class returned is null.
            IsPlayer = opponent?.IsPlayer ?? false;


            return opponent?.CarClass;
        }

        [Browsable(false)] public override string ComponentTypeName => "Opponent car class";
    }
}
