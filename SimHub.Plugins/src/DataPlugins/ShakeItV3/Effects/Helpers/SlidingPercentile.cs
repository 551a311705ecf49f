/*
 * Keeps a rolling histogram of recent absolute values, rounded to 0.5 steps and capped at 100,
 * plus counts of all samples and of nonzero samples. AddValue updates a bucket, queues the sample
 * with its time, then trims old samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects.Helpers
{
    public class SlidingPercentile
    {
        public List<int> CumulatedValues { get; } = new List<int>();

        private int TotalPoints;
        private int TotalNonZeroPoints;

        public Queue<KeyValuePair<DateTime, double>> Values { get; } = new Queue<KeyValuePair<DateTime, double>>();

        public SlidingPercentile()
        {
            // Makes 201 buckets for 0, 0.5, …, 100, so a value's bucket index is value / 0.5.
            for (double i = 0; i <= 100; i += 0.5)
            {
                CumulatedValues.Add(0);
            }
        }

        public void AddValue(double Value)
        {
            // Example: -37.26 becomes 37.3, then 74.6 doubled, rounded to 75, halved to 37.5,
            // which is bucket 75.
            var manageableValue = Math.Min(100, Math.Round(Math.Abs(Math.Round(Value, 1)) * 2) / 2);
            CumulatedValues[(int)(manageableValue / 0.5)]++;

            Values.Enqueue(new KeyValuePair<DateTime, double>(DateTime.Now, manageableValue));
            TotalPoints++;
            if (manageableValue > 0)
            {
                TotalNonZeroPoints++;
            }

            // Samples are dropped only while more than 200 are queued and the oldest is over ten
            // seconds old.
            while (Values.Count > 200 && Values.Peek().Key < DateTime.Now.AddSeconds(-10))
            {
                var removedElement = Values.Dequeue();
                CumulatedValues[(int)(removedElement.Value / 0.5)]--;
                TotalPoints--;
                if (removedElement.Value > 0)
                {
                    TotalNonZeroPoints--;
                }
            }
        }

        private double GetSequence(int index, List<KeyValuePair<double, int>> items)
        {
            var passed = 0;
            var i = 0;
            // Example: with counts 3 and 2 and an index of 4, the total reaches 5 and i stops at
            // 2.
            while (index > passed)
            {
                passed += items[i].Value;
                i++;
            }

            // When i runs past the list, the last key is returned.
            return items.Count > i ? items[i].Key : items.Last().Key;
        }
    }
}
