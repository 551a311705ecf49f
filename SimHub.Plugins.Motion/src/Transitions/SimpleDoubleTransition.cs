/*
 * Rate-limits a value toward its targets, rising and falling at separate rates per second. A fall
 * is held back until a delay has passed since the last rise.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Transitions
{
    internal class SimpleDoubleTransition
    {
        public double ChangesPerSecondRaise { get; set; }
        public double ChangesPerSecondReduction { get; set; }
#pragma warning disable IDE1006 // Les styles de nommage
        /// <summary>
        /// Null until the first GetValue call.
        /// </summary>
        double? lastValue;
#pragma warning restore IDE1006 // Les styles de nommage
        /// <summary>
        /// Time data of the last call whose target was at or above the value.
        /// </summary>
        ITimeData lastRaise;

        public double GetLastValue()
        {
            return lastValue ?? 0.0d;
        }

        public double ReductionDelaySeconds { get; set; }

        public SimpleDoubleTransition(double changesPerSecond, double changesPerSecondReduction)
        {
            ChangesPerSecondRaise = changesPerSecond;
            ChangesPerSecondReduction = changesPerSecondReduction;
        }

        public SimpleDoubleTransition(double changesPerSecond) : this(changesPerSecond, changesPerSecond)
        {
        }

        /// <summary>
        /// Moves the last value toward the target at the raise or reduction rate (changes per second);
        /// a reduction waits ReductionDelaySeconds after the last raise. The first call takes the target.
        /// </summary>
        public double GetValue(ITimeData timeData, double target)
        {
            if (lastValue == null)
            {
                lastValue = target;
                lastRaise = timeData;
                return target;
            }
            var current = lastValue.Value;
            if (target >= current)
            {
                // Example: raise rate 10, dt 0.1 s, value 0 and target 5 give 1; the value never
                // goes past the target.
                current = System.Math.Min(target, current + ChangesPerSecondRaise * timeData.ClampedDtSeconds);
                lastRaise = timeData;
            }
            else if (lastRaise == null || (timeData.TimeMs - lastRaise.TimeMs) / 1000 >= ReductionDelaySeconds)
            {
                // Example: delay 0.5 s, last rise at 1000 ms and now 1300 ms; only 0.3 s has
                // passed, so the value holds.
                current = System.Math.Max(target, current - ChangesPerSecondReduction * timeData.ClampedDtSeconds);
            }
            lastValue = current;
            return current;
        }

        internal SimpleDoubleTransition Recreate()
        {
            // Copies the rates and the delay but not the value or the last rise, so the copy jumps
            // to its first target.
            return new SimpleDoubleTransition(this.ChangesPerSecondRaise, this.ChangesPerSecondReduction)
            {
                ReductionDelaySeconds = this.ReductionDelaySeconds
            };
        }
    }
}
