// Written for the data plugins: the lap tracker that LapHitoryPlugin, PersistantTrackerPluginAttachedData,
// the dash map and the RGB effects name (PersistantTrackerPlugin.*); no file declared it.
using System;
using System.IO;
using System.Linq;
using GameReaderCommon;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    /// <summary>
    /// Records each lap of the player (path, speeds, fuel, positions), keeps it in the game database
    /// (DBManager) and keeps the best laps per game, track and car as files
    /// ("hh.mm.ss.ffff_lapid.tm.gz" in the lap storage folder) with the track map. It publishes the
    /// previous laps, the drivers around, the live deltas to the all-time and session best laps and
    /// the estimated lap times.
    /// </summary>
    [PluginDescription("Keeps lap history and best laps across sessions")]
    [PluginAuthor("SimHub")]
    [PluginName("Persistant tracker")]
    public class PersistantTrackerPlugin : PluginBase, IDataPlugin, ICorePlugin
    {
        private static PersistantTrackerPlugin instance;

        private readonly PersistantTrackerPluginAttachedData attachedData = new PersistantTrackerPluginAttachedData();
        private DataRecord current;
        private bool currentFromLapStart;
        private double speedSum;
        private string track;
        private string car;
        private Guid sessionId;
        private DataRecord allTimeBest;
        private DataRecord sessionBest;
        private DataRecord map;

        public DBManager DBManager { get; private set; }

        /// <summary>
        /// The current track's map: the stored map record, else the all-time best lap.
        /// </summary>
        public static DataRecord GetMap()
        {
            return instance?.map ?? instance?.allTimeBest;
        }

        public override void Init(PluginManager pluginManager)
        {
            instance = this;
            DBManager = new DBManager(pluginManager);
            attachedData.AttachProperties(pluginManager);
        }

        public override void End(PluginManager pluginManager)
        {
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            var d = data.NewData;
            if (!data.GameRunning || d == null || d.TrackIdWithConfig == null || d.CarId == null)
            {
                return;
            }

            if (track != d.TrackIdWithConfig || car != d.CarId)
            {
                track = d.TrackIdWithConfig;
                car = d.CarId;
                LoadBestLaps(pluginManager);
                current = null;
            }
            if (sessionId != data.SessionId)
            {
                sessionId = data.SessionId;
                sessionBest = null;
                attachedData.SessionBest.Reset();
                attachedData.SessionBestSimHub.Reset();
                current = null;
            }

            if (current != null && d.CompletedLaps > current.LapNumber - 1)
            {
                CompleteLap(pluginManager, data);
                current = null;
            }
            if (current == null)
            {
                StartLap(data);
            }
            Record(data);

            PersistantTrackerHelpers.ComputeRelative(data, attachedData);
            attachedData.AllTimeBest.ComputeDelta(d.CarCoordinates, d.CurrentLapTime, allTimeBest);
            attachedData.SessionBest.ComputeDelta(d.CarCoordinates, d.CurrentLapTime, sessionBest);
            attachedData.SessionBestSimHub.ComputeDelta(d.CarCoordinates, d.CurrentLapTime, sessionBest);
            attachedData.EstimatedLapTime_AllTimeBest.Value = allTimeBest == null ? TimeSpan.Zero : allTimeBest.LapTime + attachedData.AllTimeBest.LiveDelta.Value;
            attachedData.EstimatedLapTime_SessionBest.Value = sessionBest == null ? TimeSpan.Zero : sessionBest.LapTime + attachedData.SessionBest.LiveDelta.Value;
            attachedData.EstimatedLapTime_SessionBestSimhub.Value = sessionBest == null ? TimeSpan.Zero : sessionBest.LapTime + attachedData.SessionBestSimHub.LiveDelta.Value;
            attachedData.EstimatedLapTime_SessionBestSimhub_ReferenceTime.Value = sessionBest?.LapTime ?? TimeSpan.Zero;
            attachedData.EstimatedLapTime_SessionBestSimhub_EstimatedDelta.Value = attachedData.SessionBestSimHub.LiveDeltaSeconds.Value;
        }

        private void StartLap(GameData data)
        {
            var d = data.NewData;
            current = new DataRecord
            {
                LapId = Guid.NewGuid(),
                LapNumber = d.CompletedLaps + 1,
                SessionId = data.SessionId,
                SessionStartDate = data.SessionStartDate,
                CarId = d.CarId,
                CarModel = d.CarModel,
                TrackName = d.TrackIdWithConfig,
                ReportedTrackLength = d.ReportedTrackLength,
                GameCode = data.GameName,
                IsReplay = data.GameReplay,
                StartPosition = d.Position,
                StartFuel = d.Fuel,
            };
            // A lap joined part way is recorded for the history but never becomes a best lap.
            currentFromLapStart = data.OldData != null && data.OldData.CompletedLaps < d.CompletedLaps;
            speedSum = 0;
        }

        private void Record(GameData data)
        {
            var d = data.NewData;
            current.MaxSpeed = Math.Max(current.MaxSpeed, d.SpeedKmh);
            current.MinSpeed = Math.Min(current.MinSpeed, d.SpeedKmh);
            current.HasPitStop |= d.IsInPit > 0;
            current.EndPosition = d.Position;
            current.EndFuel = d.Fuel;
            speedSum += d.SpeedKmh;
            if (d.CarCoordinates != null)
            {
                current.CarCoordinates.Add(new PositionItem
                {
                    Key = d.CurrentLapTime,
                    Value = d.CarCoordinates.ToArray(),
                    TrackPositionPercent = d.TrackPositionPercent,
                    CurrentSector = d.CurrentSectorIndex,
                });
            }
            current.AvgSpeed = speedSum / Math.Max(1, current.CarCoordinates.Count);
        }

        /// <summary>
        /// Keeps the finished lap (the game's last lap time and its sector times) in the database,
        /// and as a best lap when it was driven from its start and beats the stored best; updates
        /// the map and the previous laps.
        /// </summary>
        private void CompleteLap(PluginManager pluginManager, GameData data)
        {
            var d = data.NewData;
            current.LapTime = d.LastLapTime;
            current.RecordDate = DateTime.Now;
            current.S1Time = d.Sector1LastLapTime;
            current.S2Time = d.Sector2LastLapTime;
            current.S3Time = d.Sector3LastLapTime;
            current.SectorDetails = d.SessionLapHistory?.LastOrDefault()?.SectorDetails.ToList();
            if (current.LapTime <= TimeSpan.Zero)
            {
                return;
            }
            DBManager.SaveDataRecord(current);

            if (currentFromLapStart && !current.HasPitStop && current.CarCoordinates.Count > 10)
            {
                if (sessionBest == null || current.LapTime < sessionBest.LapTime)
                {
                    sessionBest = current;
                    attachedData.SessionBest.ClearDeltaProgress();
                }
                if (allTimeBest == null || current.LapTime < allTimeBest.LapTime)
                {
                    allTimeBest = current;
                    attachedData.AllTimeBest.ClearDeltaProgress();
                    current.ToJsonGZipFile(Path.Combine(PersistantTrackerHelpers.GetLapStoragePath(pluginManager),
                        current.LapTime.ToString(@"hh\.mm\.ss\.ffff") + "_" + current.LapId.ToString("N") + ".tm.gz"));
                }
                if (PersistantTrackerHelpers.GetMapScore(current) > PersistantTrackerHelpers.GetMapScore(map))
                {
                    map = PersistantTrackerHelpers.SimplifyRecord(current);
                    PersistantTrackerHelpers.SaveMapRecord(PersistantTrackerHelpers.GetLapMapStorageFilename(pluginManager), map);
                }
            }

            attachedData.AllTimeBest.LastLapDelta.Value = allTimeBest == null ? 0 : (current.LapTime - allTimeBest.LapTime).TotalSeconds;
            attachedData.SessionBest.LastLapDelta.Value = sessionBest == null ? 0 : (current.LapTime - sessionBest.LapTime).TotalSeconds;
            ShowPreviousLaps();
        }

        /// <summary>
        /// Reads back the best lap kept for this track and car (the lap file with the shortest time
        /// in its name), the stored map and the previous laps.
        /// </summary>
        private void LoadBestLaps(PluginManager pluginManager)
        {
            var folder = PersistantTrackerHelpers.GetLapStoragePath(pluginManager);
            var best = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.tm.gz").OrderBy(PersistantTrackerHelpers.GetLapTimeFromFileName).FirstOrDefault()
                : null;
            allTimeBest = best?.FromJsonGZipFile<DataRecord>();
            map = PersistantTrackerHelpers.GetLapMapStorageFilename(pluginManager).FromJsonGZipFile<DataRecord>();
            attachedData.AllTimeBest.Reset();
            attachedData.AllTimeBest.ClearDeltaProgress();
            attachedData.AllTimeBest.Time.Value = allTimeBest?.LapTime ?? TimeSpan.Zero;
            ShowPreviousLaps();
        }

        private void ShowPreviousLaps()
        {
            var laps = DBManager.GetLastLaps(track, car, attachedData.PreviousLaps.Length).ToList();
            for (int i = 0; i < attachedData.PreviousLaps.Length; i++)
            {
                var lap = i < laps.Count ? laps[i] : null;
                var target = attachedData.PreviousLaps[i];
                target.Time.Value = lap?.LapTime ?? TimeSpan.Zero;
                target.IsCurrentSession.Value = lap != null && lap.SessionId == sessionId ? 1 : 0;
                target.DeltaToAlltimeBest.Value = lap == null || allTimeBest == null ? 0 : (lap.LapTime - allTimeBest.LapTime).TotalSeconds;
                target.DeltaToSessionBest.Value = lap == null || sessionBest == null ? 0 : (lap.LapTime - sessionBest.LapTime).TotalSeconds;
            }
        }
    }
}
