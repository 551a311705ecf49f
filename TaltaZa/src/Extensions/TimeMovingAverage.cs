/*
 * Keeps a running mean of timestamped samples in a FIFO queue bounded by a sample count, an age
 * limit, or both. Enqueue first evicts through CheckLimits and then folds the new value into the
 * mean. Dequeue backs the removed value out, so the mean is never recomputed by summing the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaltaZa.Extensions
{
    public class TimeMovingAverage
    {
        public double? MaxTimeMs { get; set; }

        public double? MaxSamples { get; set; }

        /// <summary>
        /// Counts every Enqueue and is not reset by Clear.
        /// </summary>
        public long totalSamples { get; set; }

        private Queue<KeyValuePair<DateTime, double>> queue =
            new Queue<KeyValuePair<DateTime, double>>();

        public double Peek()
        {
            return queue.Peek().Value;
        }

        public double Dequeue()
        {
            KeyValuePair<DateTime, double> removed = queue.Dequeue();
            // An average of 5 over 3 samples, after removing a 4, becomes (15 - 4) / 2 = 5.5.
            if (queue.Count() == 0)
                currentAverage = 0;
            else
                currentAverage =
                    ((currentAverage * (queue.Count() + 1)) - removed.Value)
                    / queue.Count();

            return removed.Value;
        }

        public int Count
        {
            get { return queue.Count(); }
        }

        private double currentAverage;

        public double CurrentAverage
        {
            get { return currentAverage; }
        }

        public void Enqueue(double value)
        {
            CheckLimits();

            totalSamples += 1;

            // An average of 4 over 2 samples plus a new 7 gives (8 + 7) / 3 = 5.
            double newAverage = ((currentAverage * (queue.Count()))
                + value) / (queue.Count() + 1);

            currentAverage = newAverage;

            queue.Enqueue(new KeyValuePair<DateTime, double>(DateTime.UtcNow, value));
        }

        public void CheckLimits()
        {
            DateTime now = DateTime.UtcNow;

            // Using >= frees a slot for the incoming sample, so at most MaxSamples remain
            // afterwards; expired samples leave only when this runs.
            while (queue.Count > 0 && ((MaxSamples != null && queue.Count >= MaxSamples)
                                  || (MaxTimeMs != null && (now - queue.Peek().Key).TotalMilliseconds > (double)MaxTimeMs)))
            {
                Dequeue();
            }
        }

        public void Clear()
        {
            queue.Clear();
            currentAverage = 0.0;
        }

        public long GetCollectedSamples()
        {
            return totalSamples;
        }
    }
}
