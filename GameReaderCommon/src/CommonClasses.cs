/*
 * Models recorded laps: each DataRecordBase carries lap and session metadata plus a list of
 * PositionItem samples, each holding a timestamp, coordinates, a sector and a lap percentage.
 * Lookups by lap percentage binary-search CarCoordinates, assuming it is sorted ascending by
 * TrackPositionPercent, then interpolate between neighbouring samples. OptimizeForMap works on a
 * deep clone, adding synthetic points at 0 and 1 and shifting coordinates so a lap whose ends
 * nearly meet closes more smoothly. JSON and LiteDB attributes decide which members are stored.
 */
using LiteDB;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TaltaZa.Extensions;

namespace GameReaderCommon
{
    /// <summary>
    /// One sampled car position; distance helpers read Value indices 0 and 2 as the horizontal axes
    /// and leave index 1 out.
    /// </summary>
    public class PositionItem : ICloneable
    {
        [JsonProperty("g")]
        public bool Generated { get; set; }

        public TimeSpan Key;
        public double[] Value;
        public int CurrentSector;
        [JsonProperty("p")]
        public double TrackPositionPercent;

        /// <summary>
        /// Json.NET conditional-serialization hook: "g" is written only for generated points.
        /// </summary>
        public bool ShouldSerializeGenerated()
        {
            return Generated;
        }

        /// <summary>
        /// Value is copied into a new array, so changing a clone's coordinates, as ConnectEnds
        /// does, leaves the source sample untouched.
        /// </summary>
        public object Clone()
        {
            return new PositionItem
            {
                Key = Key,
                Value = Value?.ToArray(),
                CurrentSector = CurrentSector,
                TrackPositionPercent = TrackPositionPercent,
            };
        }
    }

    public class SessionRecord
    {
        public int Id { get; set; }
        public DateTime SessionDate { get; set; }
        public int TotalLaps { get; set; }
        public Guid SessionId { get; set; }
        public string CarModel { get; set; }
        public string CarId { get; set; }
        public string TrackName { get; set; }
    }
    public class DataRecordBase
    {
        public string TrackDisplayName { get; set; }

        [JsonIgnore]
        public string SourceFile { get; set; }

        public double ReportedTrackLength { get; set; }
        public string GameCode { get; set; }
        public string GameReader { get; set; }
        public string TrackConfig { get; set; }
        public bool IsReplay { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<int, double> SectorDefinitions { get; set; }

        public bool IsSimplified { get; set; }

        public int Id { get; set; }
        public double MaxSpeed { get; set; }
        public double MinSpeed { get; set; } = 999;
        public double AvgSpeed { get; set; }
        public int DataPoints { get; set; }
        public bool HasPitStop { get; set; }
        public DateTime RecordDate { get; set; }
        public Guid SessionId { get; set; }
        public DateTime SessionStartDate { get; set; }
        public string CarModel { get; set; }
        public string CarId { get; set; }
        public string TrackName { get; set; }
        public bool IsDiscarded { get; set; }

        /// <summary>
        /// New instances get 3 from the initializer, but DefaultValueHandling.Populate makes
        /// Json.NET fill in 1 when a document lacks Version, so such records read as version 1.
        /// </summary>
        [DefaultValue(1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int Version = 3;

        /// <summary>
        /// Horizontal distance from indices 0 and 2 only; e.g. (0,5,0) to (3,100,4) gives 5. Both
        /// arrays need at least three elements.
        /// </summary>
        public static double GetDistanceBetweenPoints(double[] p, double[] q)
        {
            var dx = p[0] - q[0];
            var dz = p[2] - q[2];
            return Math.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty CarCoordinates, as First and Last need an
        /// element; OptimizeForMap calls this before anything else.
        /// </summary>
        public double FirstLastDistance()
        {
            return GetDistanceBetweenPoints(CarCoordinates.First(), CarCoordinates.Last());
        }

        public static double GetDistanceBetweenPoints(PositionItem p, PositionItem q)
        {
            var dx = p.Value[0] - q.Value[0];
            var dz = p.Value[2] - q.Value[2];
            return Math.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>
        /// With DefaultValue(0) and DefaultValueHandling.Ignore, a zero count is left out of the
        /// JSON.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int SourceRecordsUsedCount
        { get; set; }

        [System.ComponentModel.DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int SourceRecordsAvailableCount
        { get; set; }

        public bool HasRelativeCarCoordinates { get; set; }



        /// <summary>
        /// When coordinates are relative, source[0] is read as a lap percentage and replaced by the
        /// interpolated x, y, z; otherwise the same array comes back.
        /// </summary>
        public double[] ToAbsoluteCoordinates(double[] source)
        {
            if (!HasRelativeCarCoordinates)
                return source;

            return GetRelativeCoordinates(source[0]);
        }

        /// <summary>
        /// Linear blend on one axis: ratio 0 yields valueb, ratio 1 yields valuea; e.g. valuea 10,
        /// valueb 2, ratio 0.25 gives 4.
        /// </summary>
        private double offset(double[] valuea, double[] valueb, double ratio, int idx)
        {
            return (valuea[idx] - valueb[idx]) * ratio + valueb[idx];
        }

        /// <summary>
        /// The comparer sees the item and its index and returns 0 for a match, negative to search
        /// higher, positive to search lower. A miss returns the complement of the insertion point,
        /// always negative; an empty list gives -1.
        /// </summary>
        public static int BinarySearchForMatch<T>(IList<T> list, Func<T, int, int> comparer)
        {
            int lo = 0, hi = list.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                int result = comparer(list[mid], mid);
                if (result == 0)
                    return mid;  // Exact match
                else if (result < 0)
                    lo = mid + 1;  // Look in upper half
                else
                    hi = mid - 1;  // Look in lower half
            }
            return ~lo; // Return bitwise complement for insertion point
        }

        public bool IsInBounds(double LapPercent)
        {
            return GetPercentIndex(LapPercent) >= 0;
        }

        /// <summary>
        /// Matches the sample at or below LapPercent whose successor is at or above it; the last
        /// sample matches anything at or past its own percentage. With percentages 0, 0.25, 0.5,
        /// 0.75, 1 and LapPercent 0.3: mid 2 says go lower, mid 0 says go higher, mid 1 matches.
        /// Any miss, including a value below the first sample or an empty list, becomes -1.
        /// </summary>
        private int GetPercentIndex(double LapPercent)
        {
            int result = BinarySearchForMatch(CarCoordinates, (k, idx) =>
            {
                if (LapPercent >= CarCoordinates[idx].TrackPositionPercent && (idx == CarCoordinates.Count - 1 || LapPercent <= CarCoordinates[idx + 1].TrackPositionPercent))
                    return 0;
                else if (LapPercent < CarCoordinates[idx].TrackPositionPercent)
                    return 1;
                else
                    return -1;
            });
            if (result < 0 || result > CarCoordinates.Count)
                return -1;
            return result;
        }

        /// <summary>
        /// A match on the last sample steps back one so the final pair is used; a miss returns a
        /// zeroed three-element array.
        /// </summary>
        public double[] GetRelativeCoordinates(double LapPercent)
        {
            var index = GetPercentIndex(LapPercent);
            if (index != -1)
            {
                if (index == CarCoordinates.Count - 1)
                    index--;

                if (index < CarCoordinates.Count - 1)
                {
                    var p1 = CarCoordinates[index];
                    var p2 = CarCoordinates[index + 1];

                    // The ratio comes from MathExtensions.Offset over the two samples'
                    // percentages, and offset blends p1 and p2 by it on all three axes.
                    var ratio = MathExtensions.Offset(p2.TrackPositionPercent, p1.TrackPositionPercent, LapPercent, true);

                    return new double[] { offset(p1.Value, p2.Value, ratio, 0), offset(p1.Value, p2.Value, ratio, 1), offset(p1.Value, p2.Value, ratio, 2) };
                }
                else
                    return CarCoordinates[index].Value.ToArray();
            }
            return new double[3];
        }

        /// <summary>
        /// Sector of the sample at or before LapPercent, or -1 when the lookup misses.
        /// </summary>
        public int GetSectorId(double LapPercent)
        {
            var index = GetPercentIndex(LapPercent);
            if (index != -1)
            {
                return CarCoordinates[index].CurrentSector;
            }
            return -1;
        }

        public List<PositionItem> CarCoordinates { get; set; }
        public Guid LapId { get; set; }
        public int LapNumber { get; set; }
        public TimeSpan LapTime { get; set; }
        public TimeSpan? S1Time { get; set; }
        public TimeSpan? S2Time { get; set; }
        public TimeSpan? S3Time { get; set; }
        public List<SectorHistoryEntry> SectorDetails { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public double StartFuel { get; set; }
        public double EndFuel { get; set; }
        public int Overtakes { get; set; }
        public int Overtaken { get; set; }

        /// <summary>
        /// Computed, not stored: BsonIgnore keeps LiteDB from persisting it, and it is negative if
        /// EndFuel exceeds StartFuel.
        /// </summary>
        [BsonIgnore]
        public double FuelConsumption
        {
            get
            {
                return StartFuel - EndFuel;
            }
        }

        /// <summary>
        /// Each instance gets fresh LapId and SessionId values and room for 1000 samples; Clone
        /// overwrites both ids with the source's.
        /// </summary>
        public DataRecordBase()
        {
            LapId = Guid.NewGuid();
            SessionId = Guid.NewGuid();
            CarCoordinates = new List<PositionItem>(1000);
        }

        /// <summary>
        /// Ends closer than 40 horizontal units get a synthetic end point, then a synthetic start
        /// point, then ConnectEnds, which must run last because it measures the new first and last
        /// points. Otherwise a plain clone is returned; the receiver is unchanged either way.
        /// </summary>
        public T OptimizeForMap<T>() where T : DataRecordBase
        {
            if (FirstLastDistance() < 40)
            {
                //Close enough to make this smoother.
                var result = this.Clone<T>();
                GenerateEndPoint<T>(result);
                GenerateStartPoint<T>(result);
                ConnectEnds<T>(result);
                return result;
            }
            return this.Clone<T>();
        }

        /// <summary>
        /// Creates a projection for a synthetic end point
        /// </summary>
        private static void GenerateEndPoint<T>(T record) where T : DataRecordBase
        {
            // Needs more than ten samples and a last percentage below 1. The new point continues
            // the step q to p scaled by (1 − p%) × (p% − q%); e.g. q% 0.98 and p% 0.99 give
            // 0.0001. It is stamped 1 ms after p with percentage 1.
            if (record.CarCoordinates.Count > 10)
            {
                var p = record.CarCoordinates.Last();
                var q = record.CarCoordinates[record.CarCoordinates.Count - 2];

                if (p.TrackPositionPercent < 1.0)
                {
                    var xDistance = p.Value[0] - q.Value[0];
                    var yDistance = p.Value[1] - q.Value[1];
                    var zDistance = p.Value[2] - q.Value[2];
                    var percent = (1.0 - p.TrackPositionPercent) * (p.TrackPositionPercent - q.TrackPositionPercent);
                    record.CarCoordinates.Add(new PositionItem
                    {
                        Key = p.Key.Add(TimeSpan.FromMilliseconds(1)),
                        CurrentSector = p.CurrentSector,
                        TrackPositionPercent = 1,
                        Value = new double[] { p.Value[0] + xDistance * percent, p.Value[1] + yDistance * percent, p.Value[2] + zDistance * percent },
                        Generated = true,
                    });
                }
            }
        }

        /// <summary>
        /// Creates a projection for a synthetic start point
        /// </summary>
        private static void GenerateStartPoint<T>(T record) where T : DataRecordBase
        {
            // Mirrors the end-point rule: more than ten samples and a first percentage above 0,
            // the same factor formula over the first two samples, inserted at index 0 with
            // percentage 0 and stamped 1 ms before.
            if (record.CarCoordinates.Count > 10)
            {
                var p = record.CarCoordinates.First();
                var q = record.CarCoordinates[1];

                if (p.TrackPositionPercent > 0)
                {
                    var xDistance = p.Value[0] - q.Value[0];
                    var yDistance = p.Value[1] - q.Value[1];
                    var zDistance = p.Value[2] - q.Value[2];
                    var percent = (1.0 - p.TrackPositionPercent) * (p.TrackPositionPercent - q.TrackPositionPercent);
                    record.CarCoordinates.Insert(0, new PositionItem
                    {
                        Key = p.Key.Add(TimeSpan.FromMilliseconds(-1)),
                        CurrentSector = p.CurrentSector,
                        TrackPositionPercent = 0,
                        Value = new double[] { p.Value[0] + xDistance * percent, p.Value[1] + yDistance * percent, p.Value[2] + zDistance * percent },
                        Generated = true,
                    });
                }
            }
        }

        /// <summary>
        /// Attempts to make the starts and ends easier to connect in the chart
        /// </summary>
        private static void ConnectEnds<T>(T record) where T : DataRecordBase
        {
            var lastPoint = record.CarCoordinates.Last();
            var firstPoint = record.CarCoordinates.First();
            var xOffset = lastPoint.Value[0] - firstPoint.Value[0];
            var zOffset = lastPoint.Value[2] - firstPoint.Value[2];
            // Both loops add the x/z gap scaled by (Count − x) / Count, the second by subtracting
            // a negative factor; index 1 is never touched. With Count 4 and an x gap of 8 the
            // shifts are 8, 6, 4, 2, so the first point lands on the last point's old position and
            // the gap shrinks to gap / Count.
            for (int x = 0; x < record.CarCoordinates.Count / 2; x++)
            {
                record.CarCoordinates[x].Value[0] = record.CarCoordinates[x].Value[0] + xOffset * ((record.CarCoordinates.Count - x) / (double)record.CarCoordinates.Count);
                record.CarCoordinates[x].Value[2] = record.CarCoordinates[x].Value[2] + zOffset * ((record.CarCoordinates.Count - x) / (double)record.CarCoordinates.Count);
            }
            for (int x = record.CarCoordinates.Count / 2; x < record.CarCoordinates.Count; x++)
            {
                record.CarCoordinates[x].Value[0] = record.CarCoordinates[x].Value[0] - xOffset * ((x - record.CarCoordinates.Count) / (double)record.CarCoordinates.Count);
                record.CarCoordinates[x].Value[2] = record.CarCoordinates[x].Value[2] - zOffset * ((x - record.CarCoordinates.Count) / (double)record.CarCoordinates.Count);
            }
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor. Samples are cloned
        /// one by one, but SectorDefinitions is assigned by reference and so shared. Members not
        /// assigned here, such as IsSimplified, IsDiscarded, SectorDetails and the two
        /// SourceRecords counts, keep the new instance's defaults, so a new property needs a line
        /// here to survive cloning.
        /// </summary>
        public T Clone<T>() where T : DataRecordBase
        {
            var result = Activator.CreateInstance<T>();
            result.CarCoordinates = CarCoordinates.Select(i => i.Clone() as PositionItem).ToList();
            result.LapNumber = LapNumber;
            result.LapTime = LapTime;
            result.RecordDate = RecordDate;
            result.LapId = LapId;
            result.SessionId = SessionId;
            result.CarModel = CarModel;
            result.DataPoints = DataPoints;
            result.Id = Id;
            result.TrackName = TrackName;
            result.AvgSpeed = AvgSpeed;
            result.EndFuel = EndFuel;
            result.EndPosition = EndPosition;
            result.MaxSpeed = MaxSpeed;
            result.MinSpeed = MinSpeed;
            result.HasPitStop = HasPitStop;
            result.Overtaken = Overtaken;
            result.Overtakes = Overtakes;
            result.S1Time = S1Time;
            result.S2Time = S2Time;
            result.S3Time = S3Time;
            result.SessionStartDate = SessionStartDate;
            result.StartFuel = StartFuel;
            result.StartPosition = StartPosition;
            result.CarId = CarId;
            result.Version = Version;
            result.SectorDefinitions = SectorDefinitions;
            result.GameCode = GameCode;
            result.GameReader = GameReader;
            result.TrackConfig = TrackConfig;
            result.IsReplay = IsReplay;
            result.ReportedTrackLength = ReportedTrackLength;
            result.SourceFile = SourceFile;
            result.HasRelativeCarCoordinates = HasRelativeCarCoordinates;
            result.TrackDisplayName = TrackDisplayName;
            return result;
        }
    }
}
