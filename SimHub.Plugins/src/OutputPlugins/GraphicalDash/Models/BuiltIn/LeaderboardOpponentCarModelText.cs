/*
 * Gives the car model name (CarName) of the opponent picked by the base class, and updates the
 * player flag on each read.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentCarModelText : LeaderboardOpponentTextBase
    {
        [JsonIgnore]
        [Browsable(false)]
        public override string DesignerText => "Car Model";

        public override string GetValue(GameReaderCommon.StatusDataBase newdata)
        {
            GameReaderCommon.Opponent opponent = this.GetOpponent(newdata);
            // A null opponent sets the flag to false and makes the result null.
            this.IsPlayer = opponent?.IsPlayer ?? false;


            return opponent?.CarName;
        }

        [Browsable(false)] public override string ComponentTypeName => "Opponent car model";
    }
}
