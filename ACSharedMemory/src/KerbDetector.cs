/*
 * Keeps a sliding window of the last ten suspension samples and measures how jittery one wheel's
 * suspension velocity is over it. AddSample feeds the window and Analyse reads it.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ACSharedMemory
{
    public class KerbDetector
    {
        private Queue<FeedbackData> data = new Queue<FeedbackData>();


        public void AddSample(FeedbackData d)
        {
            // A sample is dropped entirely if any wheel's velocity is NaN or infinite.
            if (d.SuspensionVelocity.Any(i=> double.IsNaN(i) || double.IsInfinity(i)))
                return;
            
            data.Enqueue(d);

            while (data.Count > 10)
                data.Dequeue();
        }

        /// <summary>
        /// Over each run of three samples, counts how often the step between velocities changes
        /// sign and sums the first step's size. For example, 0, 1, 0 gives steps -1 and +1, so the
        /// result is one change and an amplitude of 1. With fewer than three samples it returns (0,
        /// 0).
        /// </summary>
        public (double DirectionChanges, double OverallAmplitude) Analyse(int wheelindex)
        {
            int count = 0;
            double totalDistance = 0;

            var list = data.ToList();
            for (int i = 2; i < list.Count; i++)
            {
                double d = list[i - 2].SuspensionVelocity[wheelindex] - list[i - 1].SuspensionVelocity[wheelindex];
                totalDistance += Math.Abs(d);
                double d2 = list[i - 1].SuspensionVelocity[wheelindex] - list[i].SuspensionVelocity[wheelindex];

                if (!double.IsNaN(d) && !double.IsInfinity(d)
                    && !double.IsNaN(d2) && !double.IsInfinity(d2)
                    && Math.Sign(d) != Math.Sign(d2))
                    count++;
            }
        
            return (count, totalDistance);
        }
    }
}
