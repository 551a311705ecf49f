/*
 * Builds an averaged track profile from saved lap recordings and answers pitch queries against it.
 * As soon as it is built, TrackProfileAggregate starts reading up to ten saved files for one game,
 * track and length on a background task. It averages their positions and altitudes point by point,
 * decides whether the track forms a closed loop and derives a pitch map from the altitude.
 * TrackProfileAggregator holds the current aggregate and replaces it when the game, track or
 * length changes. After Update it builds a fresh aggregate in the background and swaps it in once
 * loaded, and until loading yields data, queries return IsReady false.
 */
using GameReaderCommon;
using log4net.Core;
using NAudio.Wave;
using SimHub.Plugins.Motion.TrackProfiler;
using SimHub.Plugins.Motion.Transitions;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.TrackProfiler
{
    public partial class TrackProfileAggregate
    {
        /// <summary>
        /// Stays null unless at least one matching file contributed a point.
        /// </summary>
        public TrackProfile Aggregated { get; private set; }
        public int LoadedRecords { get; private set; }

        private double TrackLength;
        /// <summary>
        /// Set only at the end of a load that changed data; GetResult reports not ready until then.
        /// </summary>
        private bool dataReady;

        public Task LoadTask { get; }
        public TrackProfileAggregate(string gameCode, string trackId, double trackLength)
        {
            GameCode = gameCode;
            TrackId = trackId;
            TrackLength = trackLength;
            // Loading starts immediately, so callers that need the data must wait through
            // WaitReady.
            LoadTask = Task.Run(AggregateData);
        }

        private void AggregateData()
        {
            var dir = TrackProfile.GetFilePath(GameCode, TrackId, TrackLength);
            var aggregate = new TrackProfile(GameCode, null, TrackId, TrackLength, null);
            var aggregateChanged = false;
            if (!Directory.Exists(dir))
            {
                return;
            }

            int sampleCount = 0;
            // Only the first ten files returned are averaged.
            foreach (var file in FileOP.GetFilesWithExtension(dir, "*.shmtp").Take(10))
            {
                try
                {
                    // A file that fails to read or parse is skipped by the empty catch below.
                    var sample = file.FromJsonFile<TrackProfile>();
                    if (sample.IsSameCombo(GameCode, TrackId, TrackLength))
                    {
                        if (sample.Altitude != null)
                        {
                            // The loop runs over the aggregate's length, so each sample is read at
                            // the same indices and must have at least as many points.
                            for (int i = 0; i < aggregate.Altitude.Length; i++)
                            {
                                var altitude = sample.Altitude[i];
                                var x = sample.X[i];
                                var y = sample.Y[i];
                                
                                // A point counts only when altitude, X and Y all exist, which
                                // keeps the three arrays filled together.
                                if (altitude.HasValue && x.HasValue && y.HasValue)
                                {
                                    // Running mean per point: a stored 10 from one earlier sample
                                    // plus a new 14 gives (10*1 + 14)/2 = 12.
                                    aggregate.Altitude[i] = ((aggregate.Altitude[i] ?? 0) * aggregate.CollectedPoints[i] + altitude.Value) / (aggregate.CollectedPoints[i] + 1);
                                    aggregate.X[i] = ((aggregate.X[i] ?? 0) * aggregate.CollectedPoints[i] + x.Value) / (aggregate.CollectedPoints[i] + 1);
                                    aggregate.Y[i] = ((aggregate.Y[i] ?? 0) * aggregate.CollectedPoints[i] + y.Value) / (aggregate.CollectedPoints[i] + 1);
                                    aggregate.CollectedPoints[i]++;
                                    aggregateChanged = true;
                                }
                            }
                        }
                        // Counts every matching file, including ones without altitude data.
                        sampleCount++;
                        
                    }
                }
                catch (Exception)
                {

                }
            }
            
            if (aggregateChanged)
            {
                
                // Compare the first and last points that have coordinates to see whether the lap
                // ends where it started.
                var lastValidX = Enumerable.Reverse(aggregate.X).FirstOrDefault(x => x.HasValue).Value;
                var firstValidX = aggregate.X.FirstOrDefault(x => x.HasValue).Value;
                var lastValidY = Enumerable.Reverse(aggregate.Y).FirstOrDefault(y => y.HasValue).Value;
                var firstValidY = aggregate.Y.FirstOrDefault(y => y.HasValue).Value;
                var dist = Math.Sqrt(Math.Pow(lastValidX - firstValidX, 2) 
                    + Math.Pow(lastValidY - firstValidY, 2));
                // Closed when the ends are under 50 units apart, with the centre at their
                // midpoint. Ends at (0,0) and (30,40) are exactly 50 apart, so the track stays
                // open.
                if (dist < 50)
                {
                    IsClosed = true;
                    Center = new System.Drawing.PointF((float)((firstValidX + lastValidX) / 2), (float)((firstValidY + lastValidY) / 2));
                }
                aggregate.PitchMap = new double[aggregate.Altitude.Length];
                aggregate.PitchMapRaw = new double[aggregate.Altitude.Length];
                var lastPitch = 0.0;
                var interval = 4;
                // Index of the 50 m mark; pitch stays 0 up to there.
                var index = OffsetToIndex(50, aggregate);
                // Slope over four points centred on i, from Altitude[i-2] to Altitude[i+2].
                for (int i = interval / 2; i < aggregate.Altitude.Length - interval / 2; i++)
                {
                    var a1 = aggregate.Altitude[i - interval / 2];
                    var a2 = aggregate.Altitude[i + interval / 2];
                    var realInterval = aggregate.CollectionMeters * interval;
                    if (a1.HasValue && a2.HasValue
                        && i > index)
                    {
                        // Negated angle of rise: with 1 m spacing, a 2 m climb over 4 m gives
                        // atan(0.5), about 26.6 degrees, stored as -26.6. A missing altitude
                        // repeats the previous pitch.
                        lastPitch = -GeometryUtilities.RadianToDegree(Math.Atan((a2.Value - a1.Value) / realInterval));
                    }
                    aggregate.PitchMapRaw[i] = lastPitch;
                }
                // Tail points past the centred window copy the last computed pitch, while the
                // first two points stay 0.
                for (int i = aggregate.Altitude.Length - interval; i < aggregate.Altitude.Length; i++)
                {
                    aggregate.PitchMapRaw[i] = lastPitch;
                }
                // PitchMap is a plain copy of the raw map.
                for (int i = 0; i < aggregate.PitchMapRaw.Length; i++)
                {
                    aggregate.PitchMap[i] = aggregate.PitchMapRaw[i];
                }

                // Published only when data changed, with dataReady set after Aggregated.
                Aggregated = aggregate;
                LoadedRecords = sampleCount;
                dataReady = aggregateChanged;
            }
        }

        private string GameCode { get; set; }
        private string CarId { get; set; }
        private string TrackId { get; set; }
        public bool IsClosed { get; private set; }
        public PointF Center { get; private set; }

        /// <summary>
        /// Converts metres to a point count by truncating, so 75 m at 2 m per point gives 37.
        /// During loading it uses the given profile, because Aggregated is not yet set.
        /// </summary>
        int OffsetToIndex(double distance, TrackProfile aggregate = null)
            => (int)(distance / (aggregate ?? Aggregated).CollectionMeters);

        internal TrackProfileAggregatorResult GetResult(double trackPositionPercent, double distance)
        {
            if (dataReady)
            {
                var offsetFront = distance;
                var offsetRear = distance;
                
                // Index of the car's point, taken from its lap fraction.
                var currentIndex = Aggregated.PositionToIndex(trackPositionPercent);

                // Half-width of the window around the car, about 75 m and never under one point.
                var aroundOffset = Math.Max(1, OffsetToIndex(75));
                
                // The same distance sets both the look-ahead and the look-behind span.
                GetItems(offsetRear, offsetFront, currentIndex, aroundOffset, IsClosed, out var centerData, out var aheadData, out var beforeData);

                int idx = 0;

                // The lambdas capture idx, so it is reset before each list and ToList evaluates
                // each list at once. The EaseInOut input falls from 1 toward 1/count: for four
                // items it is 1, 0.75, 0.5 and 0.25.
                idx = 0;
                var frontAverage = aheadData.Select(i => i * TransitionHelpers.EaseInOut(1d - (idx++ / (double)aheadData.Count), 0, 1d)).ToList();
                idx = 0;
                var rearAverage = beforeData.Select(i => i * TransitionHelpers.EaseInOut(1d - (idx++ / (double)beforeData.Count), 0, 1d)).ToList();

                // The near-car extremes are clamped so MaxPitch is never below 0 and MinPitch is
                // never above 0.
                var maxPitch = Math.Max(centerData.MaxOrDefault(i => i), 0);
                var minPitch = Math.Min(centerData.MinOrDefault(i => i), 0);

                // Extremes across the near window and the weighted look-ahead and look-behind
                // values, clamped around 0 the same way.
                var maxPitchExt = Math.Max(Math.Max(Math.Max(maxPitch, frontAverage.MaxOrDefault(i => i)), rearAverage.MaxOrDefault(i => i)), 0);
                var minPitchExt = Math.Min(Math.Min(Math.Min(minPitch, frontAverage.MinOrDefault(i => i)), rearAverage.MinOrDefault(i => i)), 0);

                var result = new TrackProfileAggregatorResult()
                {
                    MaxPitch = maxPitchExt,
                    MinPitch = minPitchExt,
                    CurrentPitch = Aggregated.PitchMap.ItemAtIndexOrDefault(currentIndex),
                    IsClosed = IsClosed,
                    IsReady = true
                };

                return result;
            }
            else
            {
                return new TrackProfileAggregatorResult()
                {
                    IsReady = false
                };
            }
        }

        /// <summary>
        /// Fills the near window, the span ahead of it and the span behind it, using the circular
        /// variants on a closed loop. The span behind is requested with a negative count.
        /// </summary>
        private void GetItems(double distancerear, double distancefront,int currentIndex, int aroundOffset, bool isClosed, out List<double> centerData, out List<double> aheadData, out List<double> beforeData)
        {
            if (isClosed)
            {
                centerData = Aggregated.PitchMap.GetItemsCircular(currentIndex - aroundOffset, 2 * aroundOffset).ToList();
                aheadData = Aggregated.PitchMap.GetItemsCircular(currentIndex + aroundOffset, OffsetToIndex(distancefront)).ToList();
                beforeData = Aggregated.PitchMap.GetItemsCircular(currentIndex - aroundOffset, -OffsetToIndex(distancerear)).ToList();
            }         
            else             
            {                 
                centerData = Aggregated.PitchMap.GetItems(currentIndex - aroundOffset, 2 * aroundOffset).ToList();                 
                aheadData = Aggregated.PitchMap.GetItems(currentIndex + aroundOffset, OffsetToIndex(distancefront)).ToList();                 
                beforeData = Aggregated.PitchMap.GetItems(currentIndex - aroundOffset, -OffsetToIndex(distancerear)).ToList();             
            }
        }

        /// <summary>
        /// Blocks the caller until the background load ends.
        /// </summary>
        internal void WaitReady()
        {
            LoadTask.Wait();
        }
    }


    /// <summary>
    /// Holds the aggregate in use and decides when to rebuild it.
    /// </summary>
    public class TrackProfileAggregator
    {
        private TrackProfileAggregate aggregate;
        private bool asyncReload;

        /// <summary>
        /// 0 before any aggregate exists.
        /// </summary>
        public int LoadedRecords => aggregate?.LoadedRecords ?? 0;

        public TrackProfileAggregatorResult GetTrackPitch(string gameCode, string trackId, double trackLength, double trackPositionPercent, double distance)
        {
            // Game, track or length changed, so a fresh load starts; results are not ready until
            // it finishes.
            if (aggregate == null || !aggregate.IsSameCombo(gameCode, trackId, trackLength))
            {
                Load(gameCode, trackId, trackLength);
            }
            // After Update, the rebuild runs off the caller's thread. The old aggregate keeps
            // answering until the new one has loaded and replaces it.
            if (asyncReload)
            {
                asyncReload = false;
                Task.Run(() =>
                {
                    var newAggregate = new TrackProfileAggregate(gameCode, trackId, trackLength);
                    newAggregate.WaitReady();
                    aggregate = newAggregate;
                });
            }
            return aggregate.GetResult(trackPositionPercent, distance);
        }

        public void Load(string gameCode, string trackId, double trackLength)
        {
            aggregate = new TrackProfileAggregate(gameCode, trackId, trackLength);
        }

        /// <summary>
        /// Waits for loading, so a call from the UI thread blocks until all files are read.
        /// </summary>
        internal TrackProfileAggregate GetAggregate()
        {
            aggregate.WaitReady();
            return aggregate;
        }

        internal void ResetValidity()
        {
        }

        /// <summary>
        /// Only flags the reload; GetTrackPitch performs it on its next call.
        /// </summary>
        internal void Update()
        {
            asyncReload = true;
        }
    }

    /// <summary>
    /// When IsReady is false, the other values stay at their defaults.
    /// </summary>
    public class TrackProfileAggregatorResult
    {
        public bool IsReady { get; internal set; }
        public double MaxPitch { get; internal set; }
        public double MinPitch { get; internal set; }
        public bool IsClosed { get; internal set; }
        public double CurrentPitch { get; internal set; }
    }
}
