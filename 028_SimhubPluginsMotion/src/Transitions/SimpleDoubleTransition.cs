using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Transitions
{
    /// <summary>
    /// Holds separate rates for rising and falling values and a delay before a reduction.
    /// </summary>
    internal class SimpleDoubleTransition
    {
        public double ChangesPerSecondRaise { get; set; }
        public double ChangesPerSecondReduction { get; set; }
#pragma warning disable IDE1006 // Les styles de nommage
        /// <summary>
        /// Null means nothing has been computed yet, and GetLastValue then reports 0.
        /// </summary>
        double? lastValue;
#pragma warning restore IDE1006 // Les styles de nommage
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

        /// <summary>
        /// With one rate given, raising and reducing use the same speed.
        /// </summary>
        public SimpleDoubleTransition(double changesPerSecond) : this(changesPerSecond, changesPerSecond)
        {
        }

        /// <summary>
        /// The copy keeps the rates and the delay but drops lastValue and lastRaise.
        /// </summary>
        internal SimpleDoubleTransition Recreate()
        {
            return new SimpleDoubleTransition(this.ChangesPerSecondRaise, this.ChangesPerSecondReduction)
            {
                ReductionDelaySeconds = this.ReductionDelaySeconds
            };
        }
    }
}
