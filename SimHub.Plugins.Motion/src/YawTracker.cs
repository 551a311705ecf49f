/*
 * Estimates a rate of change per second from time-stamped samples kept in a sliding queue. The yaw
 * method feeds a private queue with a 150 ms window and measures each change with an
 * angle-difference function.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion {
    class YawTracker
    {
        public double GetYawChangePerSecond(DateTime packetTime, double yaw)
        {
            return GetchangePerSecond(packetTime, YawQueue, yaw, 150, (a, b) => GeometryUtilities.AnglesDifference(a, b));
        }
        public double GetchangePerSecond(DateTime packetTime, Queue<KeyValuePair<DateTime, double>> queue, double d, double delay = 250, Func<double, double, double> extractvalue = null)
        {
            double changePerSecond = 0;
            queue.Enqueue(new KeyValuePair<DateTime, double>(packetTime, d));
            // Returns zero until the queue holds at least three samples.
            if (queue.Count > 2)
            {
                // Drops samples older than the delay in milliseconds but always keeps two, so the
                // oldest sample left may still lie outside the window.
                while (queue.Count > 2 && (packetTime - queue.Peek().Key).TotalMilliseconds > delay)
                {
                    queue.Dequeue();
                }

                KeyValuePair<DateTime, double> q = queue.Peek();
                if (extractvalue == null)
                {
                    // For example, values 10 and then 13, half a second apart, give (13 - 10) /
                    // 0.5 = 6 per second. An equal time stamp returns zero instead of dividing by
                    // zero.
                    changePerSecond = q.Key == packetTime ? 0 : (d - q.Value) / (packetTime - q.Key).TotalSeconds;
                }
                else
                {
                    changePerSecond = q.Key == packetTime ? 0 : extractvalue(d, q.Value) / (packetTime - q.Key).TotalSeconds;
                }
            }
            return changePerSecond;
        }

        Queue<KeyValuePair<DateTime, double>> YawQueue = new Queue<KeyValuePair<DateTime, double>>();

    }

}
