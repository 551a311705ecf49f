/*
 * Records lap position against elapsed time and answers at what time a given position was reached.
 * Samples are kept in a list whose positions strictly increase. StoreData appends samples and
 * first drops any trailing ones at or beyond the new position. GetTimeAt uses the binary search in
 * next to find the neighbouring sample, then calls GetEstimateAtPosition. That method draws a
 * straight line through the samples up to 50 entries either side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameReaderCommon.Delta
{
    class DeltaStore
    {

        List<DeltaStorePoint> points = new List<DeltaStorePoint>(10000);

        /// <summary>
        /// Half-width, in samples, of the window GetEstimateAtPosition draws its line across.
        /// </summary>
        const int Smoothing = 50;

        public TimeSpan? GetTimeAt(double position)
        {
            TimeSpan? result = null;
            if(points.Count < 2)
            {
                return null;
            }

            DeltaStorePoint last = this.points.Last();
            // A position up to 500 units past the last sample is extrapolated from the final
            // stretch. Further beyond, next returns the last index, which fails the check below
            // and yields null.
            if(last.Position < position && last.Position > position - 500)
            {
                result = GetEstimateAtPosition(position, result, points.Count - Smoothing);
            }
            else
            {
                int nextIdx = next(points, position);

                // -1 means the target lies at or before the first sample, so no time is given.
                if (nextIdx >= 0 && nextIdx < points.Count - 1)
                {
                    result = GetEstimateAtPosition(position, result, nextIdx);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts elapsed ticks per position unit into a time. Example: p0 is at 100 and 10 s, p1
        /// is at 200 and 12 s. That gives 200,000 ticks per unit, so position 150 maps to 11 s.
        /// When no time passed between p0 and p1, the passed-in result comes back unchanged.
        /// </summary>
        private TimeSpan? GetEstimateAtPosition(double position, TimeSpan? result, int pos)
        {
            DeltaStorePoint p0 = points[Math.Max(pos - Smoothing, 0)];
            DeltaStorePoint p1 = points[Math.Min(pos + Smoothing, points.Count - 1)];

            long timeDiff = (p1.RecordTime - p0.RecordTime).Ticks;

            if (timeDiff > 0)
            {
                double timePerPosition = timeDiff / (p1.Position - p0.Position); 
                result = p0.RecordTime + TimeSpan.FromTicks((long)(timePerPosition * (position - p0.Position)));
            }
            
            return result;
        }

        internal void StoreData(double value, TimeSpan refTime)
        {
            // A zero position is ignored and never stored.
            if(value != 0)
            {
                DeltaStorePoint last = points.LastOrDefault();

                // Removing every trailing point at or beyond value keeps positions strictly
                // increasing, which the binary search and the positive divisor in
                // GetEstimateAtPosition rely on.
                while(last != null && last.Position >= value)
                {
                    points.Remove(last);
                    last = points.LastOrDefault();
                }

                if (last is null || last.Position < value)
                {
                    points.Add(new DeltaStorePoint(value, refTime, last));
                }
            }
        }

        /// <summary>
        /// Returns the index of the last sample whose Position is below target. With positions 10,
        /// 20 and 30, target 25 gives 1 and target 10 gives -1.
        /// </summary>
        private static int next(List<DeltaStorePoint> arr, double target)
        {
            int start = 0, end = arr.Count - 1;
            if (end == 0)
            {
                return -1;
            }
            if (target > arr[end].Position)
            {
                return end;
            }


            int ans = -1;
            while (start <= end)
            {
                int mid = (start + end) / 2;

                // Move to the left side if the target is smaller
                if (arr[mid].Position >= target)
                {
                    end = mid - 1;
                }

                // Move right side
                else
                {
                    ans = mid;
                    start = mid + 1;
                }
            }

            // required index
            return ans;
        }
    }

    class DeltaStorePoint
    {
        /// <summary>
        /// The first point has no predecessor, so DPosition and Drecordtime stay 0. Drecordtime is
        /// in milliseconds.
        /// </summary>
        public DeltaStorePoint(double position, TimeSpan recordTime, DeltaStorePoint prev)
        {
            this.Position = position;
            this.RecordTime = recordTime;

            if (prev != null)
            {
                this.DPosition = position - prev.Position;
                this.Drecordtime = (recordTime - prev.RecordTime).TotalMilliseconds;
            }
        }

        public TimeSpan RecordTime { get; }

        public double Position { get; }
        public double DPosition { get; }
        public double Drecordtime { get; }
    }
}
