/*
 * Holds a stopwatch that starts running as soon as an instance is built, and a private record that
 * pairs a long timestamp with a value.
 */
using System.Diagnostics;

namespace SimHub.Plugins.SimuLight
{
    internal class TimedMovingAverage
    {
        private TimedMovingAverage()
        {
            this.StopWatch = new Stopwatch();
            this.StopWatch.Start();
        }

        public Stopwatch StopWatch { get;  }

        private class DataPoint
        {
            public long TimeStamp { get; set; }
            public double Value { get; set; }
        }
    }
}
