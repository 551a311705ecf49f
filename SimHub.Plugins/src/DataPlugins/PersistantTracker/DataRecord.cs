/*
 * Builds one averaged track map from many recorded laps, and also renders, indexes and serializes
 * single records. Aggregate fills in missing track positions and sorts laps by date. It then
 * passes them through up to three rejection stages: start/end coverage, closed-loop distance, and
 * point spacing with turning angle. Each stage goes through Reject, which splits records in
 * parallel and logs reasons in the shared AggregateResult. Surviving laps are simplified for
 * mapping, sampled at evenly spaced track fractions, and their coordinates averaged into one new
 * record. Each instance can also lazily build a KD tree of its points, render itself to JPEG or
 * PNG, and serialize itself to UTF-8 JSON.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.MapRenderer;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class DataRecord : DataRecordBase, IMapLayoutRecord
    {
        /// <summary>
        /// Static locks are shared by every Reject call, so parallel workers in different calls
        /// also serialize on them; the kept list and the rejection list each have their own lock so
        /// the two can be appended at the same time.
        /// </summary>
        private static object rejectsLock = new object();
        private static object validLock = new object();



        /// <summary>
        /// When overWriteIfExists is false an existing file is left untouched; otherwise
        /// FileMode.Create truncates it before the image is written.
        /// </summary>
        public void RenderToFile(string filename, bool asMap = true, bool overWriteIfExists = true)
        {
            if (File.Exists(filename) && !overWriteIfExists)
                return;
            using (var image = new FileStream(filename, FileMode.Create))
            {
                var rec = this;
                // With asMap the simplified map version of the record is rendered instead of the
                // full point list.
                if (asMap)
                    rec = rec.OptimizeForMap<DataRecord>();
                // Only a ".jpg" extension, in any letter case, selects JPEG at quality 85; every
                // other extension, including ".jpeg", is written as PNG.
                if (Path.GetExtension(filename).Equals(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    var encoder = new JpegBitmapEncoder { QualityLevel = 85 };
                    // Render is called with its default asMap, so the drawn path is always closed
                    // into a loop here.
                    encoder.Frames.Add(BitmapFrame.Create(Render(rec)));
                    encoder.Save(image);
                }
                else
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(Render(rec)));
                    encoder.Save(image);
                }
            }
        }

        /// <summary>
        /// Draws the record's path as red points on a black background with a 20-pixel margin and
        /// returns a frozen bitmap; freezing makes the WPF bitmap immutable so it can be encoded or
        /// shared across threads.
        /// </summary>
        private static BitmapSource Render(DataRecordBase record, bool asMap = true)
        {
            ImageMapRenderer imageMapRenderer = new ImageMapRenderer(record)
            {

                DrawPoints = true,
                TrackColor = Colors.Red,
                TrackBorderColor = Colors.White,
                AlternateSectorColor = Colors.Blue,
                InnerPathWidth = Math.Max(0, 1),
                OuterPathWidth = Math.Max(0, 0),
                MinimumOuterPathWidth = Math.Max(0, 0),
                MinimumInnerPathWidth = Math.Max(0, 1),
            };
            imageMapRenderer.StartLineStyle = new SeparatorStyle() { Width = 2, Height = 5, Color = Colors.Red };
            imageMapRenderer.Margin = 20;
            imageMapRenderer.EnableShadow = false;
            imageMapRenderer.CloseLoop = asMap;

            imageMapRenderer.BackgroundColor = Colors.Black;
            // The bitmap is requested from the renderer with an argument of 2.
            var img = (BitmapSource)imageMapRenderer.GetMap(2);
            img.Freeze();
            return img;
        }

        /// <summary>
        /// A positive ReportedTrackLength wins outright; otherwise the length is the summed
        /// straight-line distance between consecutive points, so a record with zero or one point
        /// yields 0.
        /// </summary>
        public static double Distance(DataRecordBase mr)
        {
            if (mr.ReportedTrackLength > 0)
                return mr.ReportedTrackLength;
            // Distance calculation, loop over all recorded coords.
            double distance = 0;
            if (mr?.CarCoordinates != null)
                for (int i = 1; i < mr.CarCoordinates.Count; i++)
                {
                    distance += Distance(mr.CarCoordinates[i].Value, mr.CarCoordinates[i - 1].Value);
                }
            return distance;
        }
        /// <summary>
        /// Uses only the first three components of each array, so both arrays need at least three
        /// entries.
        /// </summary>
        public static double Distance(double[] a, double[] b)
        {
            // Simple euclidean distance calculation.
            return (double)Math.Sqrt(Math.Pow(b[0] - a[0], 2) + Math.Pow(b[1] - a[1], 2) + Math.Pow(b[2] - a[2], 2));
        }

        /// <summary>
        /// Returns the largest time gap in milliseconds between consecutive points, skipping the
        /// first and last gap; records with fewer than four points yield 0.
        /// </summary>
        private static double GetTimeAccuracy(DataRecord source)
        {
            var max = 0.0;
            for (int i = 1; i < source.CarCoordinates.Count - 2; i++)
            {
                max = Math.Max(max, (source.CarCoordinates[i + 1].Key - source.CarCoordinates[i].Key).TotalMilliseconds);
            }
            return max;
        }
        private static double GetMinTimeAccuracy(DataRecord source)
        {
            var max = 0.0;
            for (int i = 1; i < source.CarCoordinates.Count - 2; i++)
            {
                max = Math.Min(max, (source.CarCoordinates[i + 1].Key - source.CarCoordinates[i].Key).TotalMilliseconds);
            }
            return max;
        }

        /// <summary>
        /// Largest spatial step between consecutive points over the same interior range as
        /// GetTimeAccuracy, skipping the first and last step.
        /// </summary>
        private static double GetAccuracy(DataRecord source)
        {
            var max = 0.0;
            for (int i = 1; i < source.CarCoordinates.Count - 2; i++)
            {
                max = Math.Max(max, DataRecord.Distance(source.CarCoordinates[i].Value, source.CarCoordinates[i + 1].Value));
            }
            return max;
        }

        /// <summary>
        /// Largest jump in TrackPositionPercent between any two neighbouring points, including the
        /// first and last pair; for example, positions 0.10 then 0.25 give 0.15.
        /// </summary>
        private static double GetAccuracyPosition(DataRecord source)
        {
            double max = 0.0;
            for (int i = 0; i < source.CarCoordinates.Count - 1; i++)
            {
                max = Math.Max(max, Math.Abs(source.CarCoordinates[i].TrackPositionPercent - source.CarCoordinates[i+1].TrackPositionPercent));
            }
            return max;
        }

        /// <summary>
        /// Largest absolute turning angle in degrees at interior points. GetAngle compares the step
        /// arriving at a point with the step leaving it, so a straight line gives 0 and a U-turn
        /// gives 180.
        /// </summary>
        private static double GetMaximumAngle(DataRecord source)
        {
            var max = 0.0;
            for (int i = 1; i < source.CarCoordinates.Count - 2; i++)
            {
                max = Math.Max(max, Math.Abs(source.GetAngle(i)));
            }
            return max;
        }

        /// <summary>
        /// Keep the records that are not rejected, and list the rejected ones in the aggregate result.
        /// </summary>
        public static List<DataRecord> Reject(List<DataRecord> source, AggregateResult aggregate, Func<DataRecord, KeyValuePair<bool, string>> isRejected)
        {
            // Workers add items in completion order, so the kept list need not follow the order of
            // source.
            var validResults = new List<DataRecord>();

            Parallel.ForEach(source, item =>
            {
                var rejected = isRejected(item);
                if (!rejected.Key)
                {
                    lock (validLock)
                    {
                        validResults.Add(item);
                    }
                }
                else
                {
                    lock (rejectsLock)
                    {
                        // The rejection list is created on first use, so an AggregateResult that
                        // nobody rejected from may keep a null RejectedRecords.
                        aggregate.RejectedRecords = aggregate.RejectedRecords ?? new List<Reject>();
                        aggregate.RejectedRecords.Add(new Reject
                        {
                            Record = item,
                            Reason = rejected.Value
                        });
                    }
                }
            }
            );

            return validResults;
        }

        /// <summary>
        /// Returns an empty result for no input, a result with no Result when too few records
        /// survive, and null when the averaged path has fewer than 10 points, so callers must
        /// handle all three.
        /// </summary>
        public static AggregateResult Aggregate(List<DataRecord> records, int minimumRecordCount = 1, int recordPointsDistanceTolerance = 3, int recordPointsTimingTolerance = 1000, int maxRecords = 50)
        {
            AggregateResult finalResult = new AggregateResult();
            if (records.Count == 0)
                return new AggregateResult();
            // Modifies records in place; true means at least one record had no track positions and
            // received evenly spaced ones.
            var isNew = GenerateTrackPositionPercent(records);
            records = records.OrderBy(i => i.RecordDate).ToList();
            int seenSectors = 1;
            var finalRecord = new DataRecord
            {
                SourceRecordsAvailableCount = records.Count()
            };

            finalRecord.HasRelativeCarCoordinates = records.Any(i => i.HasRelativeCarCoordinates);
            // Record of the most spanned record.
            var maxDistance = records.Max(i => DataRecord.Distance(i));

            var sectorDefinitions = records.FirstOrDefault(i => i.SectorDefinitions != null)?.SectorDefinitions;
            // The start/end coverage check runs when any record has relative coordinates or no
            // positions were generated, because generated positions never reach 1 and would fail
            // the end test.
            if (records.Any(i => i.HasRelativeCarCoordinates) || (!isNew))
            {
                records = Reject(records, finalResult, (item) =>
                {
                    // A record must start within recordPointsDistanceTolerance distance units of
                    // the line; for example, maxDistance 4000 and tolerance 3 allow a first
                    // position up to 0.00075.
                    if (item.CarCoordinates.First().TrackPositionPercent > (1.0 / maxDistance) * recordPointsDistanceTolerance)
                    {
                        return new KeyValuePair<bool, string>(true, $"First().TrackPositionPercent = {item.CarCoordinates.First().TrackPositionPercent} < {(1.0 / maxDistance) * 10}");
                    }
                    if (item.CarCoordinates.Last().TrackPositionPercent < 1 - (1.0 / maxDistance) * recordPointsDistanceTolerance)
                    {
                        return new KeyValuePair<bool, string>(true, $"Last().TrackPositionPercent = {item.CarCoordinates.Last().TrackPositionPercent} < {(1.0 - (1.0 / maxDistance) * 10)}");
                    }
                    return new KeyValuePair<bool, string>(false, null);
                });
            }
            // The closed-loop filter runs only if some record ends within 40 units of its start;
            // otherwise open records pass through.
            if (records.Any(rec => rec.FirstLastDistance() < 40.0))
            {
                var tolerance = 40.0;
                // With many records (over half of maxRecords) of which over 40% close within 13.3
                // units, the tolerance tightens to 13.3. For example, 30 of 50 with 15 tight ones:
                // 30 > 25 and 15 > 12.
                if (records.Count > 0.5 * maxRecords && records.Count(rec => rec.FirstLastDistance() < tolerance / 3) > 0.4 * records.Count)
                    tolerance = tolerance / 3.0;
                records = ProcessClosedLoopRejects(records, finalResult, tolerance);
            }
            records = ProcessAccuracyRejects(records, recordPointsDistanceTolerance, recordPointsTimingTolerance, finalResult);


            records = records.Select(i => i.OptimizeForMap<DataRecord>()).ToList();
            // Rejection details are still returned in finalResult when too few records remain.
            if (records.Count < minimumRecordCount)
                return finalResult;
            // This overwrites the initial input count with the number that survived rejection,
            // counted before the maxRecords cut below.
            finalRecord.SourceRecordsAvailableCount = records.Count;
            // Pick only the first max.
            records = records.Take(maxRecords).ToList();
            finalResult.UsedRecords = records.ToList();
            // Roughly one sample every 2 distance units; for example, maxDistance 5001 gives nb
            // 2501 and 2502 samples from pos 0 to 1.
            var nb = Math.Ceiling((double)maxDistance / 2);
            for (int i = 0; i <= nb; i++)
            {


                var pos = i / nb;
                // Only records covering pos contribute, so averages near the ends may use fewer
                // laps and positions with none are skipped.
                var filtered = records.Where(rec => rec.IsInBounds(pos)).ToList();
                if (filtered.Count > 0)
                {
                    var item = filtered.Select(rec => rec.GetRelativeCoordinates(pos)).ToList();
                    var sectorIds = filtered.Select(rec => rec.GetSectorId(pos)).ToList();
                    // With sector definitions the sector is the highest key whose start value is
                    // at or below pos; otherwise the contributing records' sector ids are averaged
                    // and truncated.
                    if (sectorDefinitions != null && sectorDefinitions.Count > 0)
                        seenSectors = sectorDefinitions.Where(j => j.Value <= pos).Max(j => j.Key);
                    else
                        seenSectors = (int)Math.Truncate(sectorIds.Average(j => (double)j));
                    PositionItem value = new PositionItem()
                    {
                        TrackPositionPercent = pos,
                        Key = TimeSpan.FromSeconds(i),
                        Value = Average(item),
                        CurrentSector = seenSectors
                    };
                    finalRecord.CarCoordinates.Add(value);
                }

            }
            if (finalRecord.CarCoordinates.Count < 10)
                return null;
            finalRecord.SourceRecordsUsedCount = records.Count;
            finalResult.Result = finalRecord;
            return finalResult;
        }

        /// <summary>
        /// Checks run in order and the first failing one gives the reason. They are max point
        /// spacing above the distance tolerance, a track-position jump over 0.1 of a lap, a time
        /// gap above the timing tolerance in milliseconds, and a turn sharper than 45 degrees.
        /// </summary>
        private static List<DataRecord> ProcessAccuracyRejects(List<DataRecord> records, int recordPointsDistanceTolerance, int recordPointsTimingTolerance, AggregateResult res)
        {
            records = Reject(records, res, (item) =>
            {
                var acc = GetAccuracy(item);
                if (acc > recordPointsDistanceTolerance)
                {
                    return new KeyValuePair<bool, string>(true, $"GetAccuracy = {acc}");
                }
                var accPos = GetAccuracyPosition(item);
                if (accPos > 0.1)
                {
                    return new KeyValuePair<bool, string>(true, $"GetAccuracyPosition = {accPos}");
                }
                var time = GetTimeAccuracy(item);
                var mintime = GetMinTimeAccuracy(item);

                if (time > recordPointsTimingTolerance)
                {
                    return new KeyValuePair<bool, string>(true, $"GetTimeAccuracy = {time}");
                }
                var angle = GetMaximumAngle(item);
                if (angle > 45)
                {
                    return new KeyValuePair<bool, string>(true, $"GetMaximumAngle = {angle}");
                }
                return new KeyValuePair<bool, string>(false, null);
            });
            return records;
        }

        /// <summary>
        /// Planar step from point idx to idx+1 using components 0 and 2, so height in component 1
        /// is ignored; idx+1 must be a valid index.
        /// </summary>
        private Vector GetVector(int idx)
        {
            var point = CarCoordinates[idx];
            var nextPoint = CarCoordinates[idx + 1];
            return new System.Windows.Vector(nextPoint.Value[0] - point.Value[0], nextPoint.Value[2] - point.Value[2]);
        }
        private double GetAngle(int idx)
        {
            var v1 = GetVector(idx - 1);
            var v2 = GetVector(idx);
            // AngleBetween returns a signed angle in degrees, which GetMaximumAngle turns into a
            // magnitude.
            return System.Windows.Vector.AngleBetween(v1, v2);
        }

        /// <summary>
        /// Keeps only records whose first and last points lie closer than tolerance, meaning laps
        /// that return to their start.
        /// </summary>
        private static List<DataRecord> ProcessClosedLoopRejects(List<DataRecord> records, AggregateResult res, double tolerance)
        {
            records = Reject(records, res, (item) =>
            {
                var dist = item.FirstLastDistance();

                if (dist < tolerance)
                    return new KeyValuePair<bool, string>(false, null);
                return new KeyValuePair<bool, string>(true, $"FirstLastDistance = {dist}");
            });
            return records;

        }
        /// <summary>
        /// Fill in track positions for records that have none, spread evenly over their points.
        /// </summary>
        /// <param name="records"></param>
        private static bool GenerateTrackPositionPercent(List<DataRecord> records)
        {
            bool newPosition = false;
            foreach (var item in records)
            {
                // All is true for an empty list, so an empty record also sets the flag while its
                // loop does nothing.
                if (item.CarCoordinates.All(i => i.TrackPositionPercent <= 0))
                {
                    newPosition = true;
                    for (int i = 0; i < item.CarCoordinates.Count; i++)
                    {
                        // Positions are i/Count, so they never reach 1; four points give 0, 0.25,
                        // 0.5 and 0.75.
                        item.CarCoordinates[i].TrackPositionPercent = (double)i / item.CarCoordinates.Count;
                    }
                }
            }
            return newPosition;
        }


        /// <summary>
        /// Compute the average of n points.
        /// Lossy compression.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static double[] Average(List<double[]> data)
        {
            // Component-wise mean of the first three coordinates, rounded to two decimals; the
            // caller only passes non-empty lists, since Average throws on an empty one.
            return new[]{
                Math.Round(data.Average(i=> i[0]),2),
                Math.Round(data.Average(i=> i[1]),2),
                Math.Round(data.Average(i=> i[2]),2),
            };
        }

        private KdTree.KdTree<double, TreeEntry> _tree = null;
        /// <summary>
        /// Set before the first build; GetTree never clears it, so a null tree, for example from
        /// fewer than five points, is not rebuilt on later reads.
        /// </summary>
        private bool IsBuilding = false;

        [Newtonsoft.Json.JsonIgnore]
        public KdTree.KdTree<double, TreeEntry> GetTree
        {
            get
            {
                if (_tree == null && !IsBuilding)
                {
                    
                    IsBuilding = true;
                    _tree = BuildTree(CarCoordinates.ToList());
                }
                    

                return _tree;
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public KdTree.KdTree<double, TreeEntry> GetTreeAsync
        {
            // Starts the build on a worker task and returns at once, so reads return null until
            // the task has stored the tree and cleared IsBuilding.
            get
            {
                if (_tree == null && !IsBuilding)
                {
                    IsBuilding = true;
                    var v = Task.Run(() =>
                    {
                        _tree = BuildTree(CarCoordinates.ToList());
                        IsBuilding = false;
                    });
                   
                }

                return _tree;
            }
        }



        public KdTree.KdTree<double, TreeEntry> BuildTree(List<PositionItem> values)
        {


            // Fewer than five points produce no tree.
            if (values.Count < 5)
            {
                return null;
            }
            var tree = new KdTree.KdTree<double, TreeEntry>(3, new KdTree.Math.DoubleMath());
            // The first point is only a chain anchor: it is not added to the tree and carries no
            // distance.
            TreeEntry previous = new TreeEntry
            {
                Point = values.First()
            };
            int i = 1;
            double distance = 0;
            // Adds interior points only, from the second to the second-to-last of CarCoordinates.
            // Each entry stores the distance travelled from the first point and links to its
            // neighbours, so lookups can walk the path.
            foreach (var item in values.Skip(1).Take(this.CarCoordinates.Count -2).ToList())
            {
                distance += PersistantTrackerHelpers.Distance(previous.Point.Value, item.Value);
                var entry = new TreeEntry { Point = item, PreviousEntry = previous, Distance = distance };
                if (previous != null)
                {
                    previous.NextEntry = entry;
                }
                tree.Add(item.Value, entry);
                i++;
                previous = entry;
            }
            // The last point closes the chain as a next link but is not searchable in the tree and
            // has no distance.
            previous.NextEntry = new TreeEntry
            {
                Point = this.CarCoordinates.Last()
            };
            // Balancing runs once after all inserts rather than per insert.
            tree.Balance();
            // Cumulative distance up to the second-to-last point; for points along a line at 0, 1,
            // 3, 6 and 10 this is 6.
            TotalDistance = distance;
            return tree;
        }

        [Newtonsoft.Json.JsonIgnore]
        public double TotalDistance { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Guid InstanceId { get; } = Guid.NewGuid();

        public byte[] GetBytes()
        {
            // JsonIgnore keeps the tree, TotalDistance and InstanceId out of the output.
            var output = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return Encoding.UTF8.GetBytes(output);
        }
    }

}
