/*
 * Keeps a time-windowed running average of values. Each AddValue stamps the value with the current
 * UTC time and then drops entries from the front while the oldest is more than AveragingSeconds
 * older than the new one, so the list stays in time order and only recent values count.
 */
namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class AveragingValues
    {
        /// <summary>
        /// Kept in insertion order, which makes the oldest entry always index 0.
        /// </summary>
        private List<KeyValuePair<DateTime, double>> Values = new List<KeyValuePair<DateTime, double>>();

        public AveragingValues()
        {
            AveragingSeconds = 4;
        }

        public double AveragingSeconds { get; set; }

        public void AddValue(double value)
        {
            var nowDate = DateTime.UtcNow;
            Values.Add(new KeyValuePair<DateTime, double>(nowDate, value));

            // Remove outdated elements
            while (Values.Count > 0 && (nowDate - Values[0].Key).TotalSeconds > AveragingSeconds)
            {
                Values.RemoveAt(0);
            }
        }

        public double GetAverage()
        {
            // An empty window averages to 0 rather than throwing from Average.
            if (Values.Count == 0)
                return 0;

            return Values.Average(i => i.Value);
        }

        public void Clear() => Values.Clear();
    }
}
