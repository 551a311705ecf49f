/*
 * Keeps a queue of timestamped samples with a running mean updated incrementally on each enqueue
 * and dequeue instead of recomputed. Enqueue first evicts old samples through CheckLimits, by
 * count and by age relative to the new timestamp, then folds the new value into the mean.
 * totalSamples counts every enqueued sample, including evicted ones, and Clear does not reset it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Core
{
    public class MotionTimeMovingAverage
    {
        Queue<KeyValuePair<double, double>> keyValuePairs = new Queue<KeyValuePair<double, double>>();
        private double avg;

        public double? MaxTimeMs { get; set; } = null;
        public double? MaxSamples { get; set; } = null;
        public long totalSamples { get; set; } = 0;

        public double Peek()
        {
            // Queue.Peek throws when the queue is empty.
            return keyValuePairs.Peek().Value;
        }

        public double StdDev()
        {
            return MathNet.Numerics.Statistics.Statistics.StandardDeviation(keyValuePairs.Select(k => k.Value));
        }

        public IEnumerable<double> Values => keyValuePairs.Select(k => k.Value);

        public double Dequeue()
        {
            var t = keyValuePairs.Dequeue();

            if (keyValuePairs.Count() == 0)
            {
                avg = 0;
            } else {
                // Removes the value from the old mean: mean 4 over 2, 4, 6, dequeuing 2 gives (4×3
                // − 2)/2 = 5.
                avg = (avg * (keyValuePairs.Count + 1) - t.Value) / keyValuePairs.Count;
            }
            return t.Value;
        }

        public int Count => keyValuePairs.Count;
        public double CurrentAverage => avg;

        public void Enqueue(double timeMs, double value)
        {
            CheckLimits(timeMs);

            totalSamples++;
            // Example: mean 5 over two samples, adding 8 gives (5×2 + 8)/3 = 6.
            var avgNewValue = (avg * keyValuePairs.Count + value) / (keyValuePairs.Count + 1);
            avg = avgNewValue;
            keyValuePairs.Enqueue(new KeyValuePair<double, double>(timeMs, value));
            
        }

        public void CheckLimits(double timeMs)
        {
            // A null limit never matches, since lifted comparisons with null are false; with
            // MaxSamples 3 eviction stops at 2, so after Enqueue at most 3 remain.
            while (
                keyValuePairs.Count > 0
                && (
                    keyValuePairs.Count >= MaxSamples || (timeMs - keyValuePairs.Peek().Key) > MaxTimeMs
                    )
            )
            {
                Dequeue();
            }
        }

        public void Clear()
        {
            keyValuePairs.Clear();
            avg = 0;
        }

        public long GetCollectedSamples()
        {
            return totalSamples;
        }
    }
}
