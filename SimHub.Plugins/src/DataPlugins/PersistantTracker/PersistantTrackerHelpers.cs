/*
 * Serves the tracker plugin's per-tick and per-lap work: it fills the ahead/behind opponent slots,
 * scores and thins recorded lap maps, builds storage paths from the current track and car, and
 * works out the live delta against a reference lap. Delta lookup starts from the record's spatial
 * tree. GetLapDelta and GetMapScore both lean on the Distance overloads and on Along, which
 * interpolates along the recorded path. Shared map records are gzipped JSON sent as a multipart
 * POST by UploadFile. Most path helpers read manager.LastData.NewData, so game data must already
 * exist when they are called.
 */
using GameReaderCommon;
using log4net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TaltaZa;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using ACToolsUtilities;
using ProSwitchPanelSDK;
using System.Net;
using System.Security.Policy;
using System.Diagnostics;


namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public static class PersistantTrackerHelpers
    {
        public static void SaveMapRecord(string mapstorage, DataRecord record)
        {
            // Writes the whole record as gzip-compressed JSON to the given path.
            record.ToJsonGZipFile(mapstorage);
        }

        public static void ComputeRelative(GameData data, PersistantTrackerPluginAttachedData attachedData)
        {
            // Opponents ahead are sorted by descending RelativeDistanceToPlayer and those behind
            // by ascending distance. In both lists, opponents with a null distance sort first,
            // because OrderBy places null nullable keys before any value.
            if (data.NewData.Opponents != null)
            {
                FillRelative(
                    data.NewData.OpponentsAheadOnTrack.OrderBy((i) => { return -i.RelativeDistanceToPlayer; }).ToList(),
                    attachedData.Ahead);
                FillRelative(
                    data.NewData.OpponentsBehindOnTrack.OrderBy((i) => { return i.RelativeDistanceToPlayer; }).ToList(),
                    attachedData.Behind);
            }
        }

        public static void FillRelative(List<Opponent> ahead, PersistantTrackerPluginAttachedData.RelativeOpponent[] target)
        {
            // Slot i takes the i-th opponent of the sorted list, so the five slots hold the first
            // five. Slots with no opponent are cleared so stale drivers do not linger. Every
            // target element must already exist, as AttachProperties creates them; a null slot
            // would throw here.
            for (int i = 0; i < target.Length; i++)
            {
                if (ahead.Count > i)
                {

                    target[i].Position.Value = ahead[i].Position;
                    target[i].Name.Value = ahead[i].Name;
                    target[i].ShortName.Value = ahead[i].ShortName;
                    target[i].Initials.Value = ahead[i].Initials;
                    target[i].CarName.Value = ahead[i].CarName;
                    target[i].CarNumber.Value = ahead[i].CarNumber;
                    target[i].CarClass.Value = ahead[i].CarClass;
                    // Missing numeric values from the game become 0. Missing string values stay
                    // null.
                    target[i].Gap.Value = ahead[i].RelativeGapToPlayer ?? 0;
                    target[i].GapToPlayer.Value = ahead[i].GaptoPlayer ?? 0;
                    target[i].RaceGapToPlayer.Value = ahead[i].GapToPlayerCombined;
                    // The leader gap is shown as the player gap is: whole laps when behind by laps,
                    // else seconds.
                    target[i].RaceGapToLeader.Value = ahead[i].LapsToLeader.HasValue && ahead[i].LapsToLeader != 0
                        ? ahead[i].LapsToLeader.Value.ToString("+0;-0", CultureInfo.InvariantCulture) + "L"
                        : ahead[i].GaptoLeader?.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture);
                    target[i].Distance.Value = ahead[i].RelativeDistanceToPlayer ?? 0;
                    target[i].Irating.Value = ahead[i].IRacing_IRating ?? 0;
                    target[i].CurrentLap.Value = ahead[i].CurrentLap ?? 0;
                    target[i].LastLapTime.Value = ahead[i].LastLapTime;
                    target[i].BestLapTime.Value = ahead[i].BestLapTime;
                    target[i].LapsToPlayer.Value = ahead[i].LapsToPlayer ?? 0;
                    target[i].LapsToLeader.Value = ahead[i].LapsToLeader ?? 0;
                    // Speed arrives in km/h and is converted to the unit the user selected.
                    // Cleared slots get 0.
                    target[i].Speed.Value = PluginManager.Instance.GameManager.KmhToLocalSpeedUnit(ahead[i].Speed ?? 0);

                }
                else
                {
                    target[i].Position.Value = 0;
                    target[i].Name.Value = null;
                    target[i].ShortName.Value = null;
                    target[i].Initials.Value = null;
                    target[i].CarName.Value = null;
                    target[i].CarNumber.Value = null;
                    target[i].CarClass.Value = null;
                    target[i].Gap.Value = 0;
                    target[i].GapToPlayer.Value = 0;
                    target[i].RaceGapToPlayer.Value = null;
                    target[i].RaceGapToLeader.Value = null;
                    target[i].Distance.Value = 0;
                    target[i].Irating.Value = 0;
                    target[i].CurrentLap.Value = 0;
                    target[i].LastLapTime.Value = TimeSpan.Zero; ;
                    target[i].BestLapTime.Value = TimeSpan.Zero; ;
                    target[i].LapsToPlayer.Value = 0;
                    target[i].LapsToLeader.Value = 0;
                    target[i].Speed.Value = 0;
                }
            }
        }

        /// <summary>
        /// Scores how complete a recorded lap map looks, from 0 to 9. A null record, or one with 10
        /// or fewer points, scores 0. The start is checked either by track percent or, when that is
        /// 0, by time. For example, a first percent of 0.03 adds 2 (≤0.1 and ≤0.05), 0.97 adds 2,
        /// and 0.5 adds nothing.
        /// </summary>
        public static int GetMapScore(DataRecordBase mr)
        {
            var checkPassed = true;
            int score = 0;

            if (mr != null && mr.CarCoordinates.Count > 10)
            {
                score++;

                if (mr.CarCoordinates.First().TrackPositionPercent > 0)
                {
                    if (mr.CarCoordinates.First().TrackPositionPercent <= 0.1) score++;
                    if (mr.CarCoordinates.First().TrackPositionPercent <= 0.05) score++;
                    if (mr.CarCoordinates.First().TrackPositionPercent >= 0.9) score++;
                    if (mr.CarCoordinates.First().TrackPositionPercent >= 0.95) score++;
                }
                else
                {
                    // Without a track percent, the start counts as good if the first sample lies
                    // within 10 s (plus 1) or 5 s (plus 1) of the lap start.
                    if (mr.CarCoordinates.First().Key <= TimeSpan.FromSeconds(10)) score++;
                    if (mr.CarCoordinates.First().Key <= TimeSpan.FromSeconds(5)) score++;
                }


                // Distance(mr) is the summed length of the path. Closure checks only run on paths
                // longer than 100 units. The gap between the first and last point earns a point
                // under 40 units and another under 5.
                if (Distance(mr) > 100)
                {
                    if (Distance(mr.CarCoordinates.First().Value, mr.CarCoordinates.Last().Value) < 40) score++;
                    if (Distance(mr.CarCoordinates.First().Value, mr.CarCoordinates.Last().Value) < 5) score++;

                    var firstPoint = mr.CarCoordinates.First().Value;
                    checkPassed = true;
                    // Earns a point only if no sample is more than 20 units from the first point.
                    foreach (var point in mr.CarCoordinates)
                    {

                        if (Distance(firstPoint, point.Value) > 20)
                        {
                            checkPassed = false;
                            break;
                        }
                    }
                    if (checkPassed) score++;
                }

                // Ending past sector 1 and starting in sector 1 or earlier earn one point each.
                if (mr.CarCoordinates.Last().CurrentSector > 1) score++;
                if (mr.CarCoordinates.First().CurrentSector <= 1) score++;

                var previous = mr.CarCoordinates.First().Key;
                checkPassed = true;
                // Earns a point when no two consecutive samples are more than one second apart.
                foreach (var point in mr.CarCoordinates)
                {
                    if ((point.Key - previous).TotalSeconds > 1) { checkPassed = false; break; }
                    previous = point.Key;
                }
                if (checkPassed) score++;
            }

            return score;
        }

        public static DataRecord SimplifyRecord(DataRecord currentRecord)
        {
            // Records already simplified come back as they are, so repeated calls do no further
            // work.
            if (currentRecord.IsSimplified) return currentRecord;

            var simplified = currentRecord.Clone<DataRecord>();
            simplified.IsSimplified = true;

            var points = simplified.CarCoordinates;

            var i = 0;

            // Drops the next point when it is under 5 units from the current one, unless the
            // current point's x or y is 0, or when it comes under 100 ms later. The i-- compares
            // the same point with its new neighbour. For example, with samples at 0, 50 and 120
            // ms, the 50 ms sample is removed and the 120 ms sample is then tested against the 0
            // ms one.
            for (i = 0; i < points.Count - 1; i++)
            {
                if ((DataRecordBase.GetDistanceBetweenPoints(points[i], points[i + 1]) < 5 && points[i].Value[1] != 0 && points[i].Value[0] != 0) || (points[i + 1].Key - points[i].Key).TotalMilliseconds < 100)
                {
                    points.RemoveAt(i + 1);
                    i--;
                }
            }

            return simplified;
        }

        public static string GetLapStoragePath(PluginManager manager)
        {
            var data = manager.LastData.NewData;
            // One folder per cleaned track-with-config id and car id.
            return manager.GetGameStoragePath("PersistantTracker", FileOP.CleanFileName(data.TrackIdWithConfig), FileOP.CleanFileName(data.CarId));
        }

        public static string GetLapMapStorageFilename(PluginManager manager)
        {
            var data = manager.LastData.NewData;
            // Spectator sessions share the rFactor 2 map folder, because the spectator folder name
            // is rewritten.
            return manager.GetGameStoragePath("MapRecords", FileOP.CleanFileName(data.TrackIdWithConfig) + ".shtl").Replace("\\RFACTOR2Spectator\\", "\\RFACTOR2\\");
        }
        public static string GetOnlineLapMapStorageFilename(PluginManager manager)
        {
            var data = manager.LastData.NewData;
            // The reported track length is part of the name, so track variants with the same id
            // but different lengths get separate files.
            return manager.GetGameStoragePath("MapRecordsCloud", FileOP.CleanFileName(data.TrackIdWithConfig) + "-" + data.ReportedTrackLength + ".shtl").Replace("\\RFACTOR2Spectator\\", "\\RFACTOR2\\");
        }

        /// <summary>
        /// Compares the car's position with a reference lap: the nearest point of the reference
        /// (within 50 units), moved along the segment the car lies on by the car's projection on
        /// it, gives the time the reference lap took to get there. Delta is the current lap time
        /// minus that time (positive when slower), EstimatedTime the reference lap time plus the
        /// delta. With no reference point near the car the result stays empty (zero delta).
        /// </summary>
        public static LapDeltaResult GetLapDelta(double[] carCoordinates, TimeSpan currentLapTime, DataRecord record)
        {
            var result = new LapDeltaResult();
            // Only the single nearest tree point within a radius of 50 counts. A null tree or no
            // hit gives the empty result.
            var closest = record.GetTree?.RadialSearch(carCoordinates, 50, 1).FirstOrDefault()?.Value;
            if (closest == null)
            {
                return result;
            }

            // The car lies on the segment before the closest point when it projects before it.
            var from = closest;
            var along = Along(carCoordinates, closest, closest.NextEntry);
            // A projection below 1 on the previous segment means the car has not yet reached the
            // closest point, so interpolation starts from the previous entry.
            if (closest.PreviousEntry != null && Along(carCoordinates, closest.PreviousEntry, closest) < 1)
            {
                from = closest.PreviousEntry;
                along = Along(carCoordinates, from, closest);
            }
            var to = from.NextEntry;
            var time = from.Point.Key;
            var distance = from.Distance;
            if (to != null)
            {
                // Time and distance are interpolated linearly. For example, points at 10.0 s and
                // 10.4 s with along 0.5 give 10.2 s.
                time += TimeSpan.FromTicks((long)((to.Point.Key - from.Point.Key).Ticks * along));
                distance += Distance(from.Point.Value, to.Point.Value) * along;
            }

            result.ClosestPoint = closest;
            result.Delta = currentLapTime - time;
            result.EstimatedTime = record.LapTime + result.Delta;
            // Position is a 0 to 1 fraction of the recorded lap length, or 0 when that length is
            // unknown.
            result.Position = record.TotalDistance > 0 ? distance / record.TotalDistance : 0;
            return result;
        }

        /// <summary>
        /// Where the point projects on the segment a-b, from 0 (at a) to 1 (at b); 0 without a segment.
        /// </summary>
        private static double Along(double[] p, TreeEntry a, TreeEntry b)
        {
            if (b == null)
            {
                return 0;
            }
            var u = a.Point.Value;
            var v = b.Point.Value;
            var length = Distance(u, v);
            if (length == 0)
            {
                return 0;
            }
            // Dot product divided by the squared length, clamped to 0 to 1. For example, with
            // u=(0,0,0), v=(10,0,0) and p=(4,3,0), the result is 40/100 = 0.4.
            var along = ((p[0] - u[0]) * (v[0] - u[0]) + (p[1] - u[1]) * (v[1] - u[1]) + (p[2] - u[2]) * (v[2] - u[2])) / (length * length);
            return Math.Max(0, Math.Min(1, along));
        }

        public static double Distance(double[] a, double[] b)
        {
            return (double)Math.Sqrt(Math.Pow(b[0] - a[0], 2) + Math.Pow(b[1] - a[1], 2) + Math.Pow(b[2] - a[2], 2));
        }



        public static TimeSpan GetLapTimeFromFileName(string filename)
        {
            // The text before the first underscore is read as hh.mm.ss.ffff. For example,
            // "00.01.32.4560_x" gives 1:32.456. A name in another form throws FormatException.
            return TimeSpan.ParseExact(Path.GetFileNameWithoutExtension(filename).Split('_')[0], @"hh\.mm\.ss\.ffff", null);
        }

        internal static double Distance(DataRecordBase a)
        {
            // Sums the straight segments between consecutive samples. A null record, or one with
            // fewer than two points, gives 0.
            double total = 0;

            if (a != null && a.CarCoordinates != null)
            {
                for (int i = 1; i < a.CarCoordinates.Count; i++)
                {
                    total += Distance(a.CarCoordinates[i].Value, a.CarCoordinates[i - 1].Value);
                }
            }

            return total;
        }

        internal static void ShareMapLayout(DataRecord record)
        {
            try
            {
                string url = Configuration.SubmitMapUrl;
                // Replay laps are not uploaded. Any failure in building or sending the request is
                // only logged at debug level, so sharing never interrupts the caller.
                if (record.IsReplay) return;
                var byteresponse = UploadFile(url, record.ToJsonGZip(), "tmp.tm.gz");
                string response = System.Text.Encoding.Default.GetString(byteresponse);
            }
            catch (Exception e)
            {
                Logging.Current.Debug(e.ToString());
            }
        }



        /// <summary>
        /// Posts the content as a single "file" part of a multipart/form-data body and returns the
        /// raw response bytes. Network and HTTP errors propagate to the caller.
        /// </summary>
        public static byte[] UploadFile(string address, byte[] fileContent, string filename)
        {
            WebRequest request = WebRequest.Create(address);
            request.Method = "POST";
            // The boundary is made unique from the current tick count in hex. Delimiter lines use
            // it prefixed with "--", while the header carries it bare.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            boundary = "--" + boundary;

            using (var requestStream = request.GetRequestStream())
            {
                // Write the file data directly to the Stream, rather than serializing it to a string.
                byte[] bytes = Encoding.ASCII.GetBytes(boundary + System.Environment.NewLine);
                requestStream.Write(bytes, 0, bytes.Length);
                bytes = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", "file", filename, System.Environment.NewLine));
                requestStream.Write(bytes, 0, bytes.Length);
                bytes = Encoding.ASCII.GetBytes(string.Format("Content-Type: {0}{1}{1}", "binary/octet-stream", System.Environment.NewLine));
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Write(fileContent, 0, fileContent.Length);
                bytes = Encoding.ASCII.GetBytes(System.Environment.NewLine);
                requestStream.Write(bytes, 0, bytes.Length);

                // The closing delimiter is the boundary followed by "--", which ends the multipart
                // body.
                byte[] trailer = System.Text.Encoding.ASCII.GetBytes(boundary + "--");
                requestStream.Write(trailer, 0, trailer.Length);
            }

            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

    }
}
