using System;
using System.Collections.Generic;
using GameReaderCommon;
using LiteDB;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;
using TaltaZa.Extensions;

namespace GameReaderCommon {
    /// <summary>
    /// base class for keeping track data, the key of each <see cref="PositionItem"/> is used when simplifying a track
    /// to keep track of the key for the position, each item in the list should have a key that is incremental
    /// </summary>
    public class DataRecordBase {
        public string TrackDisplayName {
            get;
            set;
        }

        #region meta data
        /// <summary>tracks the source file used when loading a request so the data can be manipulated after loading</summary>
        [JsonIgnore]
        public string SourceFile {
            get;
            set;
        }

        /// <summary>
        /// track length as reported by the game at the time of recording (in meters)
        /// </summary>
        public double ReportedTrackLength { get; set; }
        #endregion meta data

        #region record keeping meta data
        public string GameCode {
            get;
            set;
        }
        public string GameReader {
            get;
            set;
        }

        /// <summary>
        /// a track can have multiple configurations (e.g. 1 being UK, another for Indy)
        /// </summary>
        public string TrackConfig {
            get;
            set;
        }


        public bool IsReplay {
            get;
            set;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<int, double> SectorDefinitions {
            get;
            set;
        }

        /// <summary>
        /// true if the data is a full set of updates, false if it only has the first and last point.
        /// </summary>
        public bool IsSimplified {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Primary key
        /// </summary>
        public int Id { get; set; }

        #region Extra calculated info
        //calculated info
        /*
         returns the distance on the horizontal plane from one point to another
         */
        public static double GetDistanceBetweenPoints(double[] p, double[] q) {
            // Index 1 (Y) is left out, so height differences add nothing to the distance.
            var dx = p[0] - q[0];
            var dz = p[2] - q[2];
            return Math.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>
        /// looks at the distance from the start of the lap to the end of the lap
        /// </summary>
        /// <returns></returns>
        public double FirstLastDistance() {
            // This throws when CarCoordinates is empty.
            return GetDistanceBetweenPoints(CarCoordinates.First(), CarCoordinates.Last());
        }


        public static double GetDistanceBetweenPoints(PositionItem p, PositionItem q) {
            var dx = p.Value[0] - q.Value[0];
            var dz = p.Value[2] - q.Value[2];
            return Math.Sqrt(dx * dx + dz * dz);
        }

        #endregion Calculated Info

        #region extra values to be filled in
        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int SourceRecordsUsedCount {
            get;
            set;
        }

        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int SourceRecordsAvailableCount {
            get;
            set;
        }

        public bool HasRelativeCarCoordinates { get; set; }
        #endregion extra values to filled in

        public double[] ToAbsoluteCoordinates(double[] source) {
            // With relative coordinates, source[0] is taken as a lap fraction and turned back into
            // an XYZ point.
            return HasRelativeCarCoordinates ? this.GetRelativeCoordinates(source[0]) : source;
        }

        /// <summary>
        /// offsets a value based on two inputs
        /// </summary>
        /// <param name="valuea"></param>
        /// <param name="valueb"></param>
        /// <param name="ratio"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        private double offset(double[] valuea, double[] valueb, double ratio, int idx) {
            // Linear interpolation: a ratio of 0 returns valueb and a ratio of 1 returns valuea.
            return (valuea[idx] - valueb[idx]) * ratio + valueb[idx];
        }

        /// <summary>
        /// does a binary search on a list
        /// </summary>
        /// <param name="list">the list to do a binary search on</param>
        /// <param name="comparer">function comparing a potential value, should return: 0 if a match, 1 if value is lower than target, -1 if value is higher than target</param>
        /// <returns>index of the match, or the complement of the last index evaluated</returns>
        public static int BinarySearchForMatch<T>(IList<T> list, Func<T, int, int> comparer) {
            int lowIndex = 0;
            int highIndex = list.Count - 1;

            while (lowIndex <= highIndex) {
                // Example: low=0 and high=9 give mid=4.
                int midIndex = (lowIndex + highIndex) / 2;
                int comparisonResult = comparer(list[midIndex], midIndex);

                if (comparisonResult == 0) {
                    return midIndex;
                }

                // A negative comparer result means the target lies above mid.
                if (comparisonResult < 0) {
                    lowIndex = midIndex + 1;
                } else {
                    highIndex = midIndex - 1;
                }
            }
            // The return is always negative on a miss; ~result gives the insertion point.
            return ~lowIndex;
        }

        public bool IsInBounds(double LapPercent) {
            int idx = GetPercentIndex(LapPercent);
            return idx >= 0;
        }

        private int GetPercentIndex(double LapPercent) {
            int idx = DataRecordBase.BinarySearchForMatch(CarCoordinates, (k, idx) => {
                // A match is the segment [idx, idx+1] that contains LapPercent; the last point
                // accepts any value at or above its own percent.
                if (LapPercent >= CarCoordinates[idx].TrackPositionPercent) {
                    if (idx == CarCoordinates.Count - 1 || LapPercent <= CarCoordinates[idx + 1].TrackPositionPercent) {
                        return 0;
                    }
                }
                return LapPercent < CarCoordinates[idx].TrackPositionPercent ? 1 : -1;
            });
            // A miss from the search is negative and is turned into -1, so callers only need to
            // test for -1.
            if (idx < 0 || idx > CarCoordinates.Count) {
                return -1;
            }
            return idx;
        }

        public double[] GetRelativeCoordinates(double LapPercent) {
            int idx = GetPercentIndex(LapPercent);
            if (idx != -1) {
                if (idx == CarCoordinates.Count - 1) {
                    // On the final point the index moves back by one so that a pair to interpolate
                    // between still exists.
                    idx--;
                }
                if (idx < CarCoordinates.Count - 1) {
                    //determine what portion of the distance between the two is
                    var valuea = CarCoordinates[idx];
                    var valueb = CarCoordinates[idx + 1];
                    // The ratio runs from 0 at valueb to 1 at valuea, the order offset takes.
                    var ratio = MathExtensions.Offset(valueb.TrackPositionPercent, valuea.TrackPositionPercent, LapPercent, true);
                    //return the offset between them with the offset ratio added
                    return new double[] { offset(valuea.Value, valueb.Value, ratio, 0), offset(valuea.Value, valueb.Value, ratio, 1), offset(valuea.Value, valueb.Value, ratio, 2) };
                }

                return CarCoordinates[idx].Value.ToArray();
            }


            // When the percent is out of range, the origin (0,0,0) is returned instead of
            // throwing.
            return new double[3];

        }

        public int GetSectorId(double LapPercent) {
            int idx = GetPercentIndex(LapPercent);
            if (idx != -1) {
                return CarCoordinates[idx].CurrentSector;
            }
            return -1;
        }
        #region Standard Properties
        public List<PositionItem> CarCoordinates {
            get;
            set;
        }

        public Guid LapId {
            get;
            set;
        }

        /// <summary>
        /// which lap in the session this is
        /// </summary>
        public int LapNumber {
            get;
            set;
        }

        /// <summary>
        /// the lap time
        /// </summary>
        public TimeSpan LapTime {
            get;
            set;
        }

        /// <summary>
        /// the sector 1 time
        /// </summary>
        public TimeSpan? S1Time {
            get;
            set;
        }

        /// <summary>
        /// the sector 2 time
        /// </summary>
        public TimeSpan? S2Time {
            get;
            set;
        }

        /// <summary>
        /// the sector 3 time
        /// </summary>
        public TimeSpan? S3Time {
            get;
            set;
        }


        public List<SectorHistoryEntry> SectorDetails { get; set; }

        public double MaxSpeed {
            get;
            set;
        }

        /// <summary>
        /// 999 is a sentinel above any real speed, so the first real sample replaces it.
        /// </summary>
        public double MinSpeed { get; set; } = 999;

        /// <summary>
        /// start position of the lap, used to record how many positions were gained or lost by the end of the lap
        /// </summary>
        public int StartPosition {
            get;
            set;
        }

        /// <summary>
        /// end position of the lap, used to record how many positions were gained or lost by the end of the lap
        /// </summary>
        public int EndPosition {
            get;
            set;
        }

        public double StartFuel {
            get;
            set;
        }
        public double EndFuel {
            get;
            set;
        }

        /// <summary>
        /// Derived from StartFuel and EndFuel, so it is not stored in LiteDB.
        /// </summary>
        [BsonIgnore]
        public double FuelConsumption {
            get {
                return StartFuel - EndFuel;
            }
        }

        public int Overtakes {
            get;
            set;
        }

        public int Overtaken {
            get;
            set;
        }

        public double AvgSpeed {
            get;
            set;
        }

        /// <summary>
        /// How many data points were collected to make this lap
        /// </summary>
        public int DataPoints {
            get;
            set;
        }

        public bool HasPitStop {
            get;
            set;
        }

        /// <summary>
        /// date the lap occured
        /// </summary>
        public DateTime RecordDate {
            get;
            set;
        }

        public Guid SessionId {
            get;
            set;
        }

        /// <summary>
        /// date of the session start
        /// </summary>
        public DateTime SessionStartDate {
            get;
            set;
        }

        public string CarModel {
            get;
            set;
        }
        public string CarId {
            get;
            set;
        }

        public string TrackName {
            get;
            set;
        }

        /// <summary>
        /// flags to true to let other classes know that this lap should be deleted and not be displayed, lets us undo actions safely
        /// </summary>
        public bool IsDiscarded {
            get;
            set;
        }

        //version incremented for making sure everything still works when the class is updated
        [DefaultValue(1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int Version {
            get;
            set;
        } = 6;

        #endregion Standard Properties


        public DataRecordBase() {
            //initialize all the things
            LapId = Guid.NewGuid();
            SessionId = Guid.NewGuid();
            // The capacity of 1000 is only a pre-allocation and sets no limit on the number of
            // points.
            CarCoordinates = new List<PositionItem>(1000);
        }

        /// <summary>
        /// Only works if the track is simplified with an increment of 10 when optimized
        /// </summary>
        /// <typeparam name="T">The telemetry record type.</typeparam>
        /// <returns>Optimized telemetry record.</returns>
        /// <remarks>
        /// Creates an optimized telemetry record for track map display.
        /// </remarks>
        public T OptimizeForMap<T>() where T : DataRecordBase {
            // The closing seam is generated only when start and end lie within 40 units of each
            // other on the horizontal plane.
            if (FirstLastDistance() < 40) {
                T record = Clone<T>();
                // The end point is added before the start point is inserted, so the Count-2
                // neighbour is read from the list before any insertion.
                GenerateEndPoint(record);
                GenerateStartPoint(record);
                ConnectEnds(record);
                return record;
            }
            return Clone<T>();
        }

        private static void GenerateEndPoint<T>(T @record) where T : DataRecordBase {
            // Laps with 10 points or fewer are left alone.
            if (@record.CarCoordinates.Count > 10) {
                //generate an end point to connect the two
                var lastPos = @record.CarCoordinates.Last();
                var lastPos2 = @record.CarCoordinates[@record.CarCoordinates.Count - 2];
                if (lastPos.TrackPositionPercent < 1) {

                    //work out points
                    var distX = lastPos.Value[0] - lastPos2.Value[0];
                    var distY = lastPos.Value[1] - lastPos2.Value[1];
                    var distZ = lastPos.Value[2] - lastPos2.Value[2];
                    var timeFromEnd = 1 - lastPos.TrackPositionPercent;
                    // Example: last=0.98 and prev=0.97 give 0.02/0.01=2 of the last step, so
                    // the point is moved along to the end of the lap. A step with no progress
                    // (a repeated sample) moves it nowhere.
                    var step = lastPos.TrackPositionPercent - lastPos2.TrackPositionPercent;
                    var distDiff = step > 0 ? timeFromEnd / step : 0;

                    @record.CarCoordinates.Add(new PositionItem() {
                        Key = lastPos.Key.Add(TimeSpan.FromMilliseconds(1)),
                        CurrentSector = lastPos.CurrentSector,
                        TrackPositionPercent = 1,
                        Value = new double[]
                        {
                            lastPos.Value[0] + distX * distDiff,
                            lastPos.Value[1] + distY * distDiff,
                            lastPos.Value[2] + distZ * distDiff
                        },
                        Generated = true
                    });
                }
            }
        }

        private static void GenerateStartPoint<T>(T @record) where T : DataRecordBase {
            if (@record.CarCoordinates.Count > 10) {
                //generate a start point to connect the two
                var firstPos = @record.CarCoordinates.First();
                var firstPos2 = @record.CarCoordinates[1];
                if (firstPos.TrackPositionPercent > 0) {

                    //work out points
                    var distX = firstPos.Value[0] - firstPos2.Value[0];
                    var distY = firstPos.Value[1] - firstPos2.Value[1];
                    var distZ = firstPos.Value[2] - firstPos2.Value[2];
                    var timeFromEnd = firstPos.TrackPositionPercent;
                    var step = firstPos2.TrackPositionPercent - firstPos.TrackPositionPercent;
                    var distDiff = step > 0 ? timeFromEnd / step : 0;

                    // Key goes 1 ms back so the Key order stays incremental.
                    @record.CarCoordinates.Insert(0, new PositionItem() {
                        Key = firstPos.Key.Add(TimeSpan.FromMilliseconds(-1)),
                        CurrentSector = firstPos.CurrentSector,
                        TrackPositionPercent = 0,
                        Value = new double[]
                        {
                            firstPos.Value[0] + distX * distDiff,
                            firstPos.Value[1] + distY * distDiff,
                            firstPos.Value[2] + distZ * distDiff
                        },
                        Generated = true
                    });
                }
            }
        }

        private static void ConnectEnds<T>(T @record) where T : DataRecordBase {
            var end = @record.CarCoordinates.Last();
            var start = @record.CarCoordinates.First();
            var distX = end.Value[0] - start.Value[0];
            var distZ = end.Value[2] - start.Value[2];
            // A share of the end-minus-start gap is added to each point, tapering linearly toward
            // the middle of the list. The second loop below adds a share that grows linearly from
            // the middle toward the end, because i-Count is negative.
            for (int i = 0; i < @record.CarCoordinates.Count / 2; i++) {
                var point = @record.CarCoordinates[i];
                point.Value[0] += (distX * (@record.CarCoordinates.Count - i)) / @record.CarCoordinates.Count;
                point.Value[2] += (distZ * (@record.CarCoordinates.Count - i)) / @record.CarCoordinates.Count;
            }
            for (int i = @record.CarCoordinates.Count / 2; i < @record.CarCoordinates.Count; i++) {
                var point = @record.CarCoordinates[i];
                point.Value[0] -= (distX * (i - @record.CarCoordinates.Count)) / @record.CarCoordinates.Count;
                point.Value[2] -= (distZ * (i - @record.CarCoordinates.Count)) / @record.CarCoordinates.Count;
            }
        }

        /// <summary>
        /// Creates a clone of the current record.
        /// </summary>
        /// <typeparam name="T">The telemetry record type.</typeparam>
        /// <returns>A clone of the current record.</returns>
        public T Clone<T>() where T : DataRecordBase {
            var @record = Activator.CreateInstance<T>();
            // Points are deep-copied so that ConnectEnds can change Value arrays without touching
            // the source; SectorDefinitions is shared, not copied.
            @record.CarCoordinates = CarCoordinates.Select<PositionItem, PositionItem>(i => i.Clone() as PositionItem).ToList();
            @record.LapNumber = LapNumber;
            @record.LapTime = LapTime;
            @record.RecordDate = RecordDate;
            @record.LapId = LapId;
            @record.SessionId = SessionId;
            @record.CarModel = CarModel;
            @record.DataPoints = DataPoints;
            @record.Id = Id;
            @record.TrackName = TrackName;
            @record.AvgSpeed = AvgSpeed;
            @record.EndFuel = EndFuel;
            @record.EndPosition = EndPosition;
            @record.MaxSpeed = MaxSpeed;
            @record.MinSpeed = MinSpeed;
            @record.HasPitStop = HasPitStop;
            @record.Overtaken = Overtaken;
            @record.Overtakes = Overtakes;
            @record.S1Time = S1Time;
            @record.S2Time = S2Time;
            @record.S3Time = S3Time;
            @record.SessionStartDate = SessionStartDate;
            @record.StartFuel = StartFuel;
            @record.StartPosition = StartPosition;
            @record.CarId = CarId;
            @record.Version = Version;
            @record.SectorDefinitions = SectorDefinitions;
            @record.GameCode = GameCode;
            @record.GameReader = GameReader;
            @record.TrackConfig = TrackConfig;
            @record.IsReplay = IsReplay;
            @record.ReportedTrackLength = ReportedTrackLength;
            @record.SourceFile = SourceFile;
            @record.HasRelativeCarCoordinates = HasRelativeCarCoordinates;
            @record.TrackDisplayName = TrackDisplayName;
            return @record;
        }
    }
}
