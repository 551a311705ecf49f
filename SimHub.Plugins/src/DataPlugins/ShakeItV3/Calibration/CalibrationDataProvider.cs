/*
 * Gathers running calibration samples for feedback metrics and serves them back, keyed by track,
 * car and metric name. Init subscribes to the plugin manager's pre-update event, and each
 * qualifying frame goes through Update. Update derives roll delta, wheel RPS ratio, suspension
 * velocity and slip samples and stores them via GetCalibrationData with store set. Readers call
 * the same getters without store, which may substitute game-specific pre-calibration from
 * GamesCalibration, cached per metric in PrecalibrationData.
 */
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using TaltaZa.Extensions;
using System.Windows;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Calibration
{
    public class CalibrationDataProvider
    {
        private const string ROLLDELTA_KEY = "RollDelta";
        private const string SLIP_KEY = "Slip";
        private const string RPSTOSPEED_KEY = "RPSToSpeed";
        private const string WHEELSPEEDTOSPEEDDELTA_KEY = "WheelSpeedToSpeedDelta";
        private const string SUSPENSION_KEY = "Suspension";

        [JsonProperty("CalibrationDataV5")]
        public Dictionary<string, CalibrationData> CalibrationData = [];

        /// <summary>
        /// Newtonsoft calls this before writing CalibrationData. It first prunes keys containing
        /// DC_ or DT_ (the ToList copy lets entries be removed while iterating) and still writes
        /// the rest.
        /// </summary>
        public bool ShouldSerializeCalibrationData()
        {
            foreach (var item in CalibrationData.Keys.Where(i => i.Contains("DC_") || i.Contains("DT_")).ToList())
            {
                CalibrationData.Remove(item);
            }
            return true;
        }
       
        [JsonIgnore]
        public Queue<KeyValuePair<DateTime, double>> RollDeltaQueue = [];
        [JsonIgnore]
        public string GameCode;
        /// <summary>
        /// Memoizes GetKey per track, car and flag, so each combination's string is built once.
        /// </summary>
        private Dictionary<Tuple<string, string, bool>, string> KeyCache = [];
        public GamesCalibration GamesCalibration = GamesCalibration.FromFile();

        [JsonIgnore]
        public Dictionary<string, ICalibrationData> PrecalibrationData = [];

        [JsonIgnore]
        public bool IsSaved
        {
            get; internal set;
        }

        public CalibrationDataProvider(string gameCode)
        {
            GameCode = gameCode;
        }
        public CalibratedFeedbackData GetCalibratedFeedback(FeedbackCapabilities caps, GameData data)
        {
            return new CalibratedFeedbackData(data.NewData.FeedbackData, this, caps);
        }

        /// <summary>
        /// Builds "track;car", or just ";" when carOrGameSpecific is false; nulls become empty
        /// strings. GetCalibrationData later drops the empty parts.
        /// </summary>
        private string GetKey(GameData data, bool carOrGameSpecific)
        {
            return KeyCache.GetOrAdd(new(data.NewData.TrackIdWithConfig, data.NewData.CarModel, carOrGameSpecific), () =>
            {
                string trackInfo = data.NewData.TrackIdWithConfig ?? "";
                if (!carOrGameSpecific)
                {
                    trackInfo = "";
                }

                string carInfo = data.NewData.CarModel ?? "";
                if (!carOrGameSpecific)
                {
                    carInfo = ""; 
                }

                return trackInfo + ";" + carInfo;
            });

        }

        public ICalibrationData GetRollDeltaCalibration(GameData data, bool store = false)
        {
            var carInfo = GetKey(data, false);
            return GetCalibrationData(carInfo, ROLLDELTA_KEY, store);
        }

        public ICalibrationData GetSlipCalibration(GameData data, bool front, bool store = false)
        {
            var carInfo = GetKey(data, true);
            return GetCalibrationData(carInfo, SLIP_KEY, store);
        }

        public ICalibrationData GetRPSToSpeedCalibration(GameData data, bool front, bool store = false)
        {
            var carInfo = GetKey(data, true);
            return GetCalibrationData(carInfo, RPSTOSPEED_KEY + (front ? "Front" : "Rear"), store);
        }


        public ICalibrationData GetSuspensionCalibration(GameData data, bool store = false)
        {
            var carInfo = GetKey(data, true);
            return GetCalibrationData(carInfo, SUSPENSION_KEY, store);
        }

        /// <summary>
        /// Wheel speed over ground speed, minus one: a wheel at 105 against ground 100 gives 0.05.
        /// GroundSpeed is preferred and SpeedKmh is the fallback; a zero speed gives infinity or
        /// NaN under double division.
        /// </summary>
        public static double GetWheelToSpeedDelta(GameData data, int wheelIdx)
        {
            return data.NewData.FeedbackData.WheelSpeed[wheelIdx] / Math.Abs(data.NewData.FeedbackData.GroundSpeed ?? data.NewData.SpeedKmh) - 1d;
        }

        public double AutocalibrationDataRatio { get; set; } = 0.25;

        /// <summary>
        /// Change of the selected value per millisecond between the previous and current packet;
        /// Update calls it only when the packet times differ.
        /// </summary>
        private static double GetVelocity(GameData data, Func<StatusDataBase, double> accessor)
        {
            return (accessor(data.NewData) - accessor(data.OldData)) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalMilliseconds;
        }

        public void Update(FeedbackCapabilities caps, GameData data)
        {

            if (data.NewData?.FeedbackData == null || data.OldData?.FeedbackData == null)
            {
                return;
            }
            else
            {

                // ROLL DELTA
                if (data.NewData != null && data.NewData.PacketTime != data.OldData.PacketTime)
                {
                    // Each roll velocity sample is scaled by 3d.Offset(40d, SpeedKmh) before being
                    // queued with its packet time.
                    RollDeltaQueue.Enqueue(new KeyValuePair<DateTime, double>(data.NewData.PacketTime, GetVelocity(data, d => d.OrientationRoll) * 3d.Offset(40d, data.NewData.SpeedKmh)));

                    // Keeping at most 7 packets and at most 1 second of data
                    while ((data.NewData.PacketTime - RollDeltaQueue.Peek().Key).TotalMilliseconds > 1000 || RollDeltaQueue.Count > 7)
                    {
                        // Peek cannot meet an empty queue here, because an entry was just enqueued
                        // and it is zero milliseconds from itself.
                        RollDeltaQueue.Dequeue();
                    }
                }

                if (data.NewData.SpeedKmh > 2 && data.OldData != null && data.NewData != null)
                {
                    // WHEELS RPS
                    if (caps.WheelsRPS && data.NewData.Brake < 5 && data.NewData.SpeedKmh > 50)
                    {
                        // The ratio is gathered only above 50 km/h with brake under 5. Wheels 0
                        // and 1 feed the Front entry, and wheels 2 and 3 feed the Rear one.
                        for (int i = 0; i < 4; i++)
                        {
                            var value = Math.Abs(data.NewData.FeedbackData.WheelRPS[i] / (data.NewData.SpeedKmh));
                            UpdateData(GetRPSToSpeedCalibration(data, i < 2, true) as CalibrationData, value);
                        }
                    }

                    // SUSPENSION VELOCITY
                    if (caps.SuspensionVelocity)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Wheels in grass or gravel are left out; the other wheels all feed
                            // one suspension entry for the car and track.
                            if (!data.NewData.FeedbackData.WheelInGrassOrGravel[i])
                            {
                                UpdateData(GetSuspensionCalibration(data, true) as CalibrationData, data.NewData.FeedbackData.SuspensionVelocity[i]);
                            }
                        }
                    }

                    // WHEELS SLIP
                    if (caps.WheelsSlip)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // All four wheels add samples to the same slip entry.
                            UpdateData(GetSlipCalibration(data, i < 2, true) as CalibrationData, data.NewData.FeedbackData.WheelSlip[i]);
                        }
                    }

                    // ROLL
                    if (caps.HasYawPitchOrRoll && RollDeltaQueue.Count == 7)
                    {
                        // Needs a full queue of seven samples so GetRollDelta can read the middle
                        // one.
                        var value = GetRollDelta();
                        UpdateData(GetRollDeltaCalibration(data, true) as CalibrationData, value);
                    }

                }
            }
        }

        /// <summary>
        /// The middle sample minus the mean of all seven: values 0,0,0,7,0,0,0 give 7 - 1 = 6.
        /// </summary>
        public double GetRollDelta()
        {
            return RollDeltaQueue.ElementAt(3).Value - RollDeltaQueue.Average(i => i.Value);
        }

        /// <summary>
        /// Sampling stops once more than 7000 points were added. Callers pass store true, so the
        /// value comes from the CalibrationData dictionary.
        /// </summary>
        private void UpdateData(CalibrationData calibrationData, double value)
        {
            if (calibrationData.CalibrationPointsAdded <= 7000)
            {
                calibrationData.AddValue(value);
            }
        }

        private ICalibrationData GetCalibrationData(string calibrationDataKey, string metricName, bool store = false)
        {
            // Joins the key and metric and drops empty parts: ";" + ";RollDelta" becomes
            // "RollDelta", and "Spa;" + ";Slip" becomes "Spa;Slip".
            calibrationDataKey = string.Join(";", (calibrationDataKey + ";" + metricName).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
            ICalibrationData calibrationData = null;

            if (!store)
            {
                calibrationData = CalibrationData.GetValueOrBuildDefault(calibrationDataKey, () => new CalibrationData());
            }
            else
            {
                calibrationData = CalibrationData.GetOrAdd(calibrationDataKey, () => new CalibrationData(), false);
            }

            // game specific pre-calibration data
            var gamePrecalibration = this.GamesCalibration.Get(GameCode);

            // Only reads reach the pre-calibration lookup, so Update always samples into the plain
            // per-key data. The cache is per metric name only; the first read picks the game's
            // preloaded data or the current data and logs which.
            if (!store)
            {
                var data = PrecalibrationData.GetOrAdd(metricName, () =>
                {
                    var preCalibration = gamePrecalibration.PrecalibrationData.GetValueOrDefault(metricName);
                    if (preCalibration != null)
                    {
                        Logging.Current.Info($"Loaded {gamePrecalibration.GameCodes} {metricName} pre-calibration data");
                        return preCalibration;
                    }

                    Logging.Current.Info($"Warn no {metricName} pre-calibration data available, using autocalibration as a fallback");
                    return calibrationData;
                });

                // Preloaded data is rebound to the current key's autocalibration data on every
                // read, so it follows track or car changes.
                if (data is PreloadedCalibrationData preloadedCalibrationData)
                {
                    preloadedCalibrationData.AutoCalibrationData = calibrationData;
                }

                // A cached plain entry that is not the current one is replaced by the current
                // data. Otherwise the cached object, preloaded or the same instance, is returned.
                if (data is not PreloadedCalibrationData && data != calibrationData)
                {
                    PrecalibrationData[metricName] = calibrationData;
                }
                else
                {
                    calibrationData = data;
                }
            }



            // Pushes the provider's blend ratio, 0.25 by default, into preloaded data each time it
            // is handed out.
            if (calibrationData is PreloadedCalibrationData d)
            {
                d.AutocalibrationDataRatio = AutocalibrationDataRatio;
            }

            return calibrationData;

        }

        /// <summary>
        /// Removing before adding keeps repeated Init calls from subscribing twice. The weak event
        /// manager keeps the static event source from holding this provider alive.
        /// </summary>
        internal void Init()
        {
            WeakEventManager<PluginManagerEvents, PreUpdateEventArgs>.RemoveHandler(PluginManagerEvents.Instance, nameof(PluginManagerEvents.PreUpdate), this.Instance_PreUpdate);
            WeakEventManager<PluginManagerEvents, PreUpdateEventArgs>.AddHandler(PluginManagerEvents.Instance, nameof(PluginManagerEvents.PreUpdate), this.Instance_PreUpdate);

        }

        /// <summary>
        /// Samples only while this provider's game is active, running and not paused, with feedback
        /// data in both frames. IsSaved is cleared because the data is about to change.
        /// </summary>
        private void Instance_PreUpdate(object sender, PreUpdateEventArgs e)
        {
            PluginManager pm = PluginManager.Instance;
            var prevgameData = e.GameData;

            if (pm.GameName == GameCode)
            {
                if (prevgameData.GameRunning && !prevgameData.GamePaused && prevgameData.OldData != null)
                {
                    if (prevgameData.NewData?.FeedbackData != null)
                    {
                        if (prevgameData.OldData?.FeedbackData != null)
                        {
                            IsSaved = false;
                            Update(pm.GameManager.GetFeedbackCapabilities(), prevgameData);
                        }
                    }
                }
            }
        }

        public GameCalibration GetGameCalibration()
        {
            return this.GamesCalibration.Get(GameCode);
        }
    }

}
