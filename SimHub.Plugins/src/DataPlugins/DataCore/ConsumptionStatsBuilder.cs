/*
 * Estimates how fast a game value that drains with distance is used up per lap, from repeated
 * telemetry updates. DataUpdate is fed each update. When the track position is known, it splits
 * driving into segments, each holding the tracked value and the fractional lap position at its
 * start and end. A segment is closed at each lap line, on a position jump, or when the car is in
 * the pits, paused or spectating. When the position is unknown, it instead samples the value once
 * per completed-lap count into FullLaps. ComputeAvg turns this shared state into LapAverage,
 * LapAverageAccuracy and PerLaps, and GetTotalLapSum and GetLapAverage query one lap from the same
 * state.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.DataCore
{
    public class ConsumptionStatsBuilder
    {
        /// <summary>
        /// Open segment being extended; null before the first usable update, after a pit, pause or
        /// spectating update, and after Reset.
        /// </summary>
        private DataSegment currentSegment;
        private readonly string dataName;
        private readonly Func<GameData, double> accessor;
        /// <summary>
        /// Closed segments longer than 0.05 lap; only Reset removes them, so averages can draw on
        /// the whole session.
        /// </summary>
        private List<DataSegment> ValidatedSegments = new List<DataSegment>();
        /// <summary>
        /// Value sampled at the first update of each completed-lap count, used only when there is
        /// no segment data.
        /// </summary>
        private List<LapStats> FullLaps = new List<LapStats>();

        /// <summary>
        /// Amount consumed per lap; -1 means there is not enough data yet.
        /// </summary>
        public double LapAverage { get; private set; } = -1;

        public ConsumptionStatsBuilder(string dataName, Func<GameData, double> accessor)
        {
            this.dataName = dataName;
            this.accessor = accessor;
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            var pos = 0.0;
            // A position of -1 means it is unknown, which switches to the whole-lap fallback
            // below.
            if (data.NewData.TrackPositionPercent != -1)
            {
                // Distance in laps, e.g. 40% into the lap after 5 completed laps gives 5.4.
                pos = data.NewData.TrackPositionPercent + data.NewData.CompletedLaps;
                // Updates at distance zero, or where the tracked value is not positive, leave the
                // segment state untouched.
                if (pos > 0 && accessor(data) > 0)
                {
                    // In pit
                    if (data.NewData.IsInPit > 0 || data.NewData.IsInPitLane > 0 || data.GamePaused || data.NewData.Spectating)
                    {
                        // Keep the distance driven before this point, then drop the segment so
                        // that changes while stopped, paused or in the pit lane never count as
                        // consumption.
                        ValidateSegment(data, pos);
                        DiscardSegment();
                    }
                    else
                    {
                        // No curent segment
                        if (currentSegment == null)
                        {
                            CreateSegment(data, pos);
                        }
                        // we got reset
                        else if (pos < (currentSegment.EndPos - 0.05) || pos > (currentSegment.EndPos + 0.05))
                        {

                            // Save current segment
                            ValidateSegment(data, pos);
                            // A jump of more than 0.05 lap from the last end position, e.g. from
                            // 5.40 to 5.10, stores the old segment unchanged and starts a fresh
                            // one here.
                            CreateSegment(data, pos);
                        }
                        // Next line, save segment
                        else if (Math.Truncate(pos) != Math.Truncate(currentSegment.StartPos) || currentSegment.LapNumber != data.NewData.CompletedLaps)
                        {

                            //Save current segment
                            UpdateSegment(data, pos);
                            // The segment is first extended to the crossing point so its last
                            // stretch counts, then stored. The new segment starts at the same
                            // position and value, so no distance is lost between laps and each
                            // segment covers at most one lap.
                            ValidateSegment(data, pos);
                            CreateSegment(data, pos);
                            ComputeAvg(pos);
                        }
                        // everything is normal
                        else
                        {

                            // Update current segment
                            UpdateSegment(data, pos);
                        }
                    }

                }
            }
            else
            {
                // Without a position, distance is counted only in whole laps.
                pos = data.NewData.CompletedLaps;

                // compute lap per lap
                if (accessor(data) > 0)
                {
                    var cl = data.NewData.CompletedLaps;
                    // we got reset, remove all next laps
                    FullLaps.RemoveAll(i => i.LapNumber > cl);

                    // Only the first sample per lap is kept, so each entry holds the value at the
                    // start of that lap.
                    if (!FullLaps.Any(i => i.LapNumber == cl))
                    {
                        FullLaps.Add(new LapStats() { LapNumber = cl, Total = accessor(data) });
                    }
                }
            }

            ComputeAvg(pos);
        }

        private void UpdateSegment(GameData data, double pos)
        {
            currentSegment.EndValue = accessor(data);
            currentSegment.EndPos = pos;
        }

        private void ComputeAvg(double pos)
        {
            // Copy, so the open segment can be included without storing it; it counts once it is
            // longer than 0.01 lap.
            var segList = ValidatedSegments.ToList();
            if (currentSegment != null && (currentSegment.EndPos - currentSegment.StartPos) > 0.01)
            {
                segList.Add(currentSegment);
            }

            // Prefers segments that started in the three whole laps before the current one, e.g.
            // at pos 7.4 those with StartPos from 4 up to but not including 7. If there are none,
            // every segment is used.
            var interestingSegments = segList.Where(i => i.StartPos >= Math.Truncate(pos) - 3 && i.StartPos < Math.Truncate(pos)).ToList();

            if (interestingSegments.Count == 0)
            {
                interestingSegments.AddRange(segList);
            }

            if (interestingSegments.Count > 0)
            {
                // Weighted by distance: total consumed divided by total laps covered, e.g. 6.0
                // used over 2.5 laps gives 2.4 per lap. LapAverageAccuracy is that lap count.
                LapAverage = interestingSegments.Sum(i => i.StartValue - i.EndValue) / interestingSegments.Sum(i => i.EndPos - i.StartPos);
                LapAverageAccuracy = interestingSegments.Sum(i => i.EndPos - i.StartPos);
            }
            else
            {
                LapAverage = -1;
            }

            // One entry per whole lap, summing the segments that started in it; PerLap scales the
            // total to a full lap when only part of the lap was covered.
            var newPerLaps = segList.GroupBy(i => Math.Truncate(i.StartPos))
                .Select(j => new LapStats() { LapNumber = (int)j.Key, Total = j.Sum(i => i.StartValue - i.EndValue), TotalLength = j.Sum(i => i.EndPos - i.StartPos) })
                .Select(i => { i.PerLap = i.Total / i.TotalLength; return i; })
                .ToList();

            if (!newPerLaps.Any())
            {
                newPerLaps = new List<LapStats>();
                if (FullLaps.Any())
                {
                    // Consumption of lap i is its start value minus the next lap's, kept only when
                    // the value fell, e.g. 50.0 then 47.5 gives 2.5. LapAverage is set on every
                    // pass, so its final value is the mean of the last three such laps at most, or
                    // -1 if none.
                    for (int i = 0; i < FullLaps.Max(f => f.LapNumber); i++)
                    {
                        var nextLap = FullLaps.FirstOrDefault(j => j.LapNumber == (i + 1));
                        var currentLap = FullLaps.FirstOrDefault(j => j.LapNumber == i);
                        if (nextLap != null && currentLap != null && (nextLap.Total - currentLap.Total) < 0)
                        {
                            newPerLaps.Add(new LapStats() { LapNumber = i, Total = -(nextLap.Total - currentLap.Total), PerLap = -(nextLap.Total - currentLap.Total), TotalLength = 1 });
                        }
                        if (newPerLaps.Any())
                        {
                            LapAverage = newPerLaps.AsEnumerable().Reverse().Take(3).Average(e => e.Total);
                        }
                        else
                        {
                            LapAverage = -1;
                        }
                    }

                }
            }

            PerLaps = newPerLaps;
        }

        public double LapAverageAccuracy { get; private set; }
        public List<LapStats> PerLaps { get; private set; }

        private void ValidateSegment(GameData data, double pos)
        {
            // Segments of 0.05 lap or less are dropped.
            if (currentSegment != null && (currentSegment.EndPos - currentSegment.StartPos) > 0.05)
            {
                ValidatedSegments.Add(currentSegment);
                Logging.Current.Info("New fuel stat aggregated " + ((currentSegment.StartValue - currentSegment.EndValue) / (currentSegment.EndPos - currentSegment.StartPos)).ToString("0.00") + "/lap");
            }
        }

        private void CreateSegment(GameData data, double pos)
        {
            // Start and end are the same point, so a new segment has zero length until
            // UpdateSegment extends it.
            currentSegment = new DataSegment() { StartValue = accessor(data), StartPos = pos, LapNumber = data.NewData.CompletedLaps };
            currentSegment.EndValue = accessor(data);
            currentSegment.EndPos = pos;
        }

        private void DiscardSegment()
        {
            currentSegment = null;
        }

        /// <summary>
        /// Clears the collected data; PerLaps and LapAverageAccuracy keep their values until the
        /// next ComputeAvg.
        /// </summary>
        internal void Reset()
        {
            ValidatedSegments.Clear();
            DiscardSegment();
            LapAverage = -1;
            FullLaps.Clear();
        }

        /// <summary>
        /// Total consumed in segments tagged with the given completed-lap count, using the stricter
        /// 0.05 threshold for the open segment; -1 when there is none.
        /// </summary>
        internal double GetTotalLapSum(int lap)
        {
            var segList = ValidatedSegments.ToList();
            if (currentSegment != null && (currentSegment.EndPos - currentSegment.StartPos) > 0.05)
            {
                segList.Add(currentSegment);
            }

            var lapSegments = segList.Where(i => i.LapNumber == lap);

            if (lapSegments.Any())
            {
                return lapSegments.Sum(i => i.StartValue - i.EndValue);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Per-lap rate for one lap taken from segments tagged with its lap count, else from the
        /// FullLaps differences as in ComputeAvg, else null.
        /// </summary>
        internal double? GetLapAverage(int lap)
        {
            var segList = ValidatedSegments.ToList();
            if (currentSegment != null && (currentSegment.EndPos - currentSegment.StartPos) > 0.01)
            {
                segList.Add(currentSegment);
            }

            var lapSegments = segList.Where(i => i.LapNumber == lap);

            if (lapSegments.Any())
            {
                return lapSegments.Sum(i => i.StartValue - i.EndValue) / lapSegments.Sum(i => i.EndPos - i.StartPos);
            }

            // compute lap per lap
            if (FullLaps.Any())
            {
                var newPerLaps = new List<LapStats>();

                for (int l = 0; l < FullLaps.Max(f => f.LapNumber); l++)
                {
                    var nextLap = FullLaps.FirstOrDefault(j => j.LapNumber == (l + 1));
                    var currentLap = FullLaps.FirstOrDefault(j => j.LapNumber == l);
                    if (nextLap != null && currentLap != null && (nextLap.Total - currentLap.Total) < 0)
                    {
                        newPerLaps.Add(new LapStats() { LapNumber = l, Total = -(nextLap.Total - currentLap.Total), PerLap = -(nextLap.Total - currentLap.Total), TotalLength = 1 });
                    }
                }
                var interestingLaps = newPerLaps.Where(i => i.LapNumber == lap).ToList();
                if (interestingLaps.Any())
                {
                    return interestingLaps.Average(i => i.Total);
                }

            }


            return null;
        }

        /// <summary>
        /// Stretch of driving from StartPos to EndPos in laps, with the tracked value at each end;
        /// LapNumber is the completed-lap count when it began.
        /// </summary>
        private class DataSegment
        {
            public double StartValue;
            public double EndValue;
            public double StartPos;
            public double EndPos;
            public int LapNumber { get; internal set; }
        }

        /// <summary>
        /// TotalLength is the laps covered, Total the amount used, and PerLap is Total divided by
        /// TotalLength; FullLaps entries use Total for the raw sampled value instead.
        /// </summary>
        public class LapStats
        {
            public int LapNumber { get; set; }
            public double TotalLength { get; set; }
            public double Total { get; set; }
            public double PerLap { get; set; }
        }
    }
}
