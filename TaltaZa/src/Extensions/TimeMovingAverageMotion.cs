/*
 * Computes the same running mean as TimeMovingAverage, but each sample carries a time in seconds
 * supplied by the caller instead of the wall clock. The latest time passed to Enqueue serves as
 * now for age eviction, so the window follows whatever clock the caller uses.
 */
using System.Collections.Generic;
using System.Linq;

namespace TaltaZa.Extensions
{
    public class TimeMovingAverageMotion
    {
        public double? MaxTimeMs { get; set; }

        public double? MaxSamples { get; set; }

        public long totalSamples { get; set; }

        private Queue<KeyValuePair<double, double>> queue =
            new Queue<KeyValuePair<double, double>>();

        public double Peek()
        {
            return queue.Peek().Value;
        }

        public double Dequeue()
        {
            KeyValuePair<double, double> removed = queue.Dequeue();
            // Backs the removed value out of the mean: 5 over 3 samples minus a 4 gives (15 - 4) /
            // 2 = 5.5.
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

        /// <summary>
        /// Latest time given to Enqueue; it is 0 before the first call and is not reset by Clear.
        /// </summary>
        private double maxTimeSeconds = 0;

        public void Enqueue(double value, double currentTimeSeconds)
        {
            // Set before CheckLimits so that eviction measures age against the incoming sample's
            // time.
            maxTimeSeconds = currentTimeSeconds;

            CheckLimits();

            totalSamples += 1;

            double newAverage = ((currentAverage * (queue.Count()))
                + value) / (queue.Count() + 1);

            currentAverage = newAverage;

            queue.Enqueue(new KeyValuePair<double, double>(currentTimeSeconds, value));
        }

        public void CheckLimits()
        {
            var now = maxTimeSeconds;

            // Seconds are scaled to milliseconds: now 10.0, oldest 9.5 and MaxTimeMs 400 give 500
            // > 400, so the oldest sample is evicted.
            while (queue.Count > 0 &&
                   ((MaxSamples != null && queue.Count >= MaxSamples)
                    || (MaxTimeMs != null && (now - queue.Peek().Key) * 1000 > (double)MaxTimeMs)))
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
