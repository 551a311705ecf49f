/*
 * Keeps a window of the most recent float samples along with running sums of the values and of
 * their squares. The population standard deviation of the window can then be read without
 * rescanning the samples.
 */
using System;
using System.Collections.Generic;

namespace SimHub.WitMotion
{
    public class SlidingStatistics
    {
        /// <summary>
        /// Window size. Once Count equals it, each new sample first evicts the oldest one.
        /// </summary>
        private readonly int _capacity;
        private readonly Queue<float> _samples = new Queue<float>();

        /// <summary>
        /// Both sums are kept in double and updated incrementally: the evicted sample is subtracted
        /// and the new one is added.
        /// </summary>
        private double _sum = 0d;
        private double _sumSq = 0d;

        public SlidingStatistics(int capacity)
        {
            _capacity = capacity;
        }

        public void AddSample(float value)
        {
            if (_samples.Count == _capacity)
            {
                var old = _samples.Dequeue();
                _sum -= old;
                _sumSq -= (double)old * old;
            }

            _samples.Enqueue(value);
            _sum += value;
            _sumSq += (double)value * value;
        }

        public int Count => _samples.Count;

        public float StandardDeviation
        {
            get
            {
                if (_samples.Count == 0)
                {
                    return 0f;
                }

                double mean = _sum / _samples.Count;
                // Population variance as E[x²] - mean²; rounding can make it slightly
                // negative, so it is clamped at zero before the square root.
                return (float)Math.Sqrt(Math.Max(_sumSq / _samples.Count - mean * mean, 0d));
            }
        }

        public void Clear()
        {
            _samples.Clear();
            // Both sums are reset with the queue, so later statistics start from an empty window.
            _sum = _sumSq = 0d;
        }
    }
}
