/*
 * Holds fan values by motor index and tells whether a new set of values differs from the last set
 * recorded.
 */
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace LanleLio.Mapper
{
    public class FansState
    {
        public FansState(double[] values)
        {
            Values = values;
        }

        public double[] Values { get; }

        public double GetValue(int motorIdx)
        {
            return Values.ItemAtIndexOrDefault(motorIdx);
        }

        internal static FansState CreateEmpty()
        {
            return new FansState(new double[0]);
        }
    }

    public class FansStateComparer
    {
        public FansState LastState { get; private set; }

        public void SetLastState(FansState state)
        {
            // The new object wraps the same array, so later writes to that array also change
            // LastState.
            LastState = new FansState(state.Values);
        }

        public bool HasChanged(FansState state)
        {
            // A missing last state and a null array both count as empty, so an empty state checked
            // before any SetLastState is unchanged; values are compared in order.
            return !Compare(state.Values, LastState?.Values);
        }

        private bool Compare(double[] state, double[] state2)
        {
            return (state2 ?? new double[0]).SequenceEqual(state ?? new double[0]);
        }
    }
}
