/*
 * Gives a numeric delta for the opponent picked by the base class, and updates the player flag.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentDelta : LeaderboardOpponentDoubleBase
    {
        public override double? GetValue(ref GameReaderCommon.StatusDataBase newdata)
        {
            GameReaderCommon.Opponent opponent = this.GetOpponent(newdata);
            this.IsPlayer = opponent?.IsPlayer ?? false;


            // LeaderboardPositionRelativeToPlayer selects DeltaToPlayer over DeltaToBest; an exact
            // 0.0 becomes null, as does a missing opponent.
            return opponent == null ? (null) : (this.LeaderboardPositionRelativeToPlayer ? ((opponent.DeltaToPlayer != 0.0) ? opponent.DeltaToPlayer : ((double?)null)) : ((opponent.DeltaToBest != 0.0) ? opponent.DeltaToBest : ((double?)null)));
        }

        public override string ComponentTypeName => "Opponent Delta";
    }
}
