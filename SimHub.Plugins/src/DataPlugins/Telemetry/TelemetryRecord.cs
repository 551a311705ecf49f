/*
 * Records game telemetry per lap and saves it as JSON, while screenshots go to a separate writer.
 * TelemetryRecorder handles plugin manager events. Each running, unpaused data update adds a
 * timing entry and one value per registered metric, all under the same integer index. Captured
 * frames reach the current writer at most once per index. Session restarts, new laps, game state
 * changes and disposal swap in a fresh TelemetryWriter, and the old one is saved in the background
 * if it holds records.
 */
using Newtonsoft.Json;

using SimHub.Plugins.DataPlugins.Telemetry.Utilities;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.Telemetry
{
    /// <summary>
    /// Default serialization writes TypeName, and the converter uses it to pick the concrete
    /// subclass when reading.
    /// </summary>
    [JsonConverter(typeof(MetricJsonConverter))]
    public abstract class Metric
    {
        public string Name;
        public string TypeName => GetType().Name;
        public abstract void AddValue(int index, object value);
    }

    public abstract class Metric<T> : Metric
    {
        public Dictionary<int, T> Values { get; set; } = new Dictionary<int, T>();
        /// <summary>
        /// Throws on a repeated index. The cast needs value to be exactly a T, so a boxed int fails
        /// for Metric&lt;double&gt;.
        /// </summary>
        public override void AddValue(int index, object value) => Values.Add(index, (T)value);
    }

    public class DoubleMetric : Metric<double>
    {
        public double? Min;
        public double? Max;
    }

    public class TelemetryRecord
    {
        public Dictionary<string, Metric> Metrics { get; } = new Dictionary<string, Metric>();
        public Dictionary<int, RecordIndex> Index { get; } = new Dictionary<int, RecordIndex>();
    }

    public class TelemetryWriter : TelemetryRecord
    {
        private IScreenShotWriter screenShotWriter;
        public int CurrentIndex { get; set; }

        public int? CurrentScreenShotIndex { get; private set; }
        public Guid LapId { get; internal set; }

        /// <summary>
        /// Returns the index before incrementing it: the first call returns 0 and the next returns
        /// 1.
        /// </summary>
        public int NewRecord(GameReaderCommon.GameData data)
        {
            var index = CurrentIndex;
            Index[index] = new RecordIndex()
            {
                LapTime = data.NewData.CurrentLapTime,
                RecordTime = DateTime.Now,
                VideoTimeStamp = screenShotWriter.CurrentTimeStamp
            };
            CurrentIndex++;
            return index;
        }

        object scLock = new object();
        int lastScreenShotIndex = 0;

        public TelemetryWriter()
        {
            screenShotWriter = ScreenShotWriterFactory.Create();
        }

        public void AddScreenShot(System.Drawing.Bitmap data)
        {
            lock (scLock)
            {
                // Passes at most one screenshot per record. With CurrentIndex 5 and
                // lastScreenShotIndex 5 the frame is dropped until NewRecord moves the index to 6.
                // Nothing is kept before the first record.
                if (CurrentIndex > 0 && CurrentIndex != lastScreenShotIndex) 
                {
                    screenShotWriter?.AddScreenShot(data);
                    lastScreenShotIndex = CurrentIndex;
                }
            }
        }

        public void Save()
        {
            lock (scLock)
            {
                this.ToJsonFile($@"telemetry\{this.LapId.ToString()}.json", new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto });
                // Save and Dispose both close and null the writer under scLock, so it is closed
                // once and later frames are skipped.
                screenShotWriter?.Close(LapId);
                screenShotWriter = null;
            }

        }
        internal void Dispose()
        {
            lock (scLock)
            {
                screenShotWriter?.Close(LapId);
                screenShotWriter = null;
            }
        }

        internal void Suspend()
        {
          
        }
    }

    public class RecordIndex
    {
        public DateTime RecordTime { get; set; }
        public TimeSpan LapTime { get; set; }
        public TimeSpan? VideoTimeStamp { get; set; }
    }

    public class TelemetryRecorder : IDisposable
    {
        public GameReaderCommon.Replays.ScreenCapture ScreenCapture { get; }
        public TelemetryWriter telemetryRecord = new TelemetryWriter();
        private IDictionary<Metric, Func<object>> updateTelemetry = new Dictionary<Metric, Func<object>>();
        public TelemetryRecorder(PluginManager manager)
        {
            CreateDefaultCollectorSet();
            manager.SessionRestart += Manager_SessionRestart;
            manager.DataUpdated += Manager_DataUpdated;
            manager.NewLap += Manager_NewLap;
            manager.GameStateChanged += Manager_GameStateChanged;
            // Replaces the writer created by the field initializer; that one has no records, so it
            // is disposed without saving.
            CreateNewFile();
            ScreenCapture = new GameReaderCommon.Replays.ScreenCapture(30, 2);
            ScreenCapture.BitmapCaptureReady = BitmapCaptureReady;
        }

        public void AddMetric<T>(Metric<T> metric, Func<T> metricValueProvider) 
        {
            updateTelemetry.Add(metric, () => metricValueProvider());
        }

        private void BitmapCaptureReady(System.Drawing.Bitmap data)
        {
            telemetryRecord.AddScreenShot(data);
        }

        private void Manager_GameStateChanged(bool running, PluginManager manager)
        {
            CreateNewFile();
        }

        private void Manager_NewLap(int completedLapNumber, bool testLap, PluginManager manager, ref GameReaderCommon.GameData data)
        {
            CreateNewFile();
        }

        private void Manager_DataUpdated(ref GameReaderCommon.GameData data, PluginManager manager)
        {
            if (data.NewData != null && data.GameRunning && !data.GamePaused)
            {
                // LapId is refreshed on every recorded update, so the file is named after the
                // latest lap id.
                telemetryRecord.LapId = data.LapId;
                var index = telemetryRecord.NewRecord(data);
                foreach (var m in updateTelemetry)
                {
                    // Each record keeps its own copy of a metric, created on first use by cloning
                    // the template. Values are keyed by the record index just returned.
                    telemetryRecord.Metrics.GetOrAdd(m.Key.Name, () => m.Key.JsonCloneSimple(), false).AddValue(index, m.Value());
                }
            }
            else if (data.GamePaused)
            {
                telemetryRecord.Suspend();
            }
        }

        private void Manager_SessionRestart(PluginManager manager)
        {
            CreateNewFile();
        }

        public void CreateNewFile()
        {
            // The new writer is installed before the old one is saved, so incoming updates and
            // frames go to it while the save runs on a background task.
            var oldRecord = telemetryRecord;
            telemetryRecord = new TelemetryWriter();
            if (oldRecord.CurrentIndex > 0) 
            {
                Task.Run(() => oldRecord.Save());
            }
            oldRecord.Dispose();
        }
        public void CreateDefaultCollectorSet() 
        {                        
            AddMetric(new DoubleMetric() { Name = "Speed Kmh", Min = 0 }, () => PluginManager.Instance.LastData.NewData.SpeedKmh);
        }

        public void Dispose()
        {
            CreateNewFile();
            ScreenCapture.Dispose();
        }
    }
}
