/*
 * Tracks the largest value added during the last one unit of accumulated time. Each Add advances
 * an internal clock by the given step, trims the candidate list, and reads Max from the list's
 * front. The list stays ordered oldest first with non-increasing values, so its front is always
 * the current maximum.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Implementations.Helpers
{
    /// <summary>
    /// Computes the maximum over a certain time interval
    /// </summary>
    public class MaxSlidingWindow
    {
        /// <summary>
        /// Holds the values that can still become the maximum; a value is dropped once a newer
        /// value at least as large arrives.
        /// </summary>
        private readonly List<MyObject> _maximumValues;
        private double _max;

        private class MyObject
        {
            public double Value { get; set; }
            public double Time { get; set; }
        }

        public MaxSlidingWindow()
        {
            _maximumValues = new List<MyObject>();
            _max = double.NegativeInfinity;
        }

        public double Max => _max;

        private double lastTime = 0;
        public void Add(double dtS, double value)
        {
            lastTime += dtS;
            var currentPair = new MyObject {Time = lastTime, Value = value};
            
            // A value at least as large as the current maximum outranks every stored candidate, so
            // the whole list can be cleared.
            if (currentPair.Value >= _max)
            {
                _maximumValues.Clear();
                _max = currentPair.Value;
            }
            else
            {
                // remove all values in _maximumValues, that are smaller than the new value
                RemoveValuesSmallerThan(currentPair.Value);
            }

            _maximumValues.Add(currentPair);

            // The entry just added is stamped one unit after the cutoff, so the scan stops at it
            // at the latest and the list is never left empty. For example, at clock 1.3 an entry
            // stamped 0.2 is removed.
            RemoveObservationsBefore(currentPair.Time - 1);
            
            // set new maximum
            _max = _maximumValues[0].Value;
        }

        private void RemoveObservationsBefore(double targetDate)
        {
            int index = 0;
            while (_maximumValues[index].Time < targetDate && index <= _maximumValues.Count - 1)
            {
                index++;
            }

            _maximumValues.RemoveRange(0, index);
        }

        private void RemoveValuesSmallerThan(double targetValue)
        {
            int lastIndex = _maximumValues.Count - 1;
            
            int backIdx = 0;
            while (backIdx <= lastIndex && _maximumValues[lastIndex - backIdx].Value <= targetValue)
            {
                backIdx++;
            }

            _maximumValues.RemoveRange(lastIndex - backIdx + 1, backIdx);
        }
    }
}
