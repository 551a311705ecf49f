/*
 * Adapts live iRacing SDK samples and recorded samples into the game-manager base class, which
 * queries the GD_ members for each normalized value. The SDK pushes samples into IRacing_NewData,
 * which stores the latest one with a timestamp. IsGameRunning treats data older than two seconds
 * as stopped, and GetNewRawData wraps the stored sample together with a flattened, cached copy of
 * the session-data tree. PreParseData fills in missing traction-control keys, records newly seen
 * telemetry and session keys to JSON sample files, and feeds the track-point builder. Serialize
 * and DeSerialize convert samples to and from a text form, using JSON with type names for
 * telemetry and raw session text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using iRacingSDK;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using TaltaZa;
using TaltaZa.Extensions;

namespace IRacingReader
{
    /// <summary>
    /// The type arguments are the enriched sample type, an IDisposable slot and the stored form
    /// used by Serialize and DeSerialize.
    /// </summary>
    public class IRacingManager : GameManagerBase<DataSampleEx, IDisposable, DataSampleStorage>
    {
        /// <summary>
        /// Turns raw session text plus its update counter into a SessionData object for
        /// DeSerialize.
        /// </summary>
        BufferedDeserializer BufferedDeserializer = new BufferedDeserializer();
        /// <summary>
        /// Latest sample from the SDK event handler. It is null until the first accepted sample and
        /// is reset to null by IsGameRunning when data goes stale.
        /// </summary>
        private DataSample lastData { get; set; }
        /// <summary>
        /// Wall-clock time when lastData was stored; IsGameRunning compares it against a two-second
        /// window.
        /// </summary>
        private DateTime lastDataDate { get; set; }
        /// <summary>
        /// Last time UpdateSampleData scanned for new keys. Resetting it to DateTime.MinValue makes
        /// the next scan run at once.
        /// </summary>
        private DateTime lastSampleIntegrityCheck { get; set; }
        /// <summary>
        /// Every telemetry key seen so far with a sample value. It is loaded from and saved to
        /// SampleTelemetry.json and used by GetDataSample to build a template sample.
        /// </summary>
        private Dictionary<string, object> sampletelemetry;
        /// <summary>
        /// Every flattened session-data key seen so far, persisted to SampleSessionData.json. Only
        /// its keys are used in GetDataSample.
        /// </summary>
        private Dictionary<string, object> samplesessiondata;

        /// <summary>
        /// Possible values of the CarLeftRight telemetry channel. The spotter methods test against
        /// the left-side and right-side subsets.
        /// </summary>
        private const int irsdk_LROff = 0;
        private const int irsdk_LRClear = 1;
        private const int irsdk_LRCarLeft = 2;
        private const int irsdk_LRCarRight = 3;
        private const int irsdk_LRCarLeftRight = 4;
        private const int irsdk_LR2CarsLeft = 5;
        private const int irsdk_LR2CarsRight = 6;

        /// <summary>
        /// Sector-time slots. GD_Sector1Time and GD_Sector2Time read indexes 0 and 1.
        /// </summary>
        private TimeSpan?[] Splits = new TimeSpan?[10];

        /// <summary>
        /// Starts the SDK listener and subscribes before loading the sample files. A missing or
        /// unreadable file that yields null leaves an empty dictionary, so later lookups and locks
        /// never see null.
        /// </summary>
        public IRacingManager() : base()
        {
            iRacingSDK.iRacing.StartListening();
            iRacingSDK.iRacing.NewData += IRacing_NewData;
            if (File.Exists("PluginsData\\IRacing\\SampleTelemetry.json"))
            {
                sampletelemetry = TaltaZa.JsonExtensions.FromJsonFile<Dictionary<string, object>>("PluginsData\\IRacing\\SampleTelemetry.json");
            }
            if (sampletelemetry == null)
            {
                sampletelemetry = new Dictionary<string, object>();
            }
            if (File.Exists("PluginsData\\IRacing\\SampleSessionData.json"))
            {
                samplesessiondata = TaltaZa.JsonExtensions.FromJsonFile<Dictionary<string, object>>("PluginsData\\IRacing\\SampleSessionData.json");
            }
            if (samplesessiondata == null)
            {
                samplesessiondata = new Dictionary<string, object>();
            }
            // Both handlers clear the opponent-speed cache, so speeds from a previous session or
            // run are not reused.
            SessionRestart += IRacingManager_SessionRestart;
            GameStateChanged += IRacingManager_GameStateChanged;
        }

        private void IRacingManager_GameStateChanged(bool running, IGameManager manager)
        {
            LastKnownOpponentSpeed.Clear();
        }

        private void IRacingManager_SessionRestart(IGameManager manager)
        {
            LastKnownOpponentSpeed.Clear();
        }

        /// <summary>
        /// Builds relative track coordinates from points added in PreParseData. It is cleared when
        /// the game stops, and its last point is read by GD_RelativeCarCoordinates.
        /// </summary>
        private ICarsReader.CoordinatesCreator coordinatesCreator = new ICarsReader.CoordinatesCreator();

        protected override double GD_Handbrake()
        {
            // Scales the raw handbrake value by 100, so a raw 0.4 becomes 40.
            return GetTValue(NewData.Raw.Telemetry, "HandbrakeRaw") * 100;
        }

        [Computed]
        protected override int GD_EngineIgnitionOn()
        {
            // Any positive battery voltage counts as ignition on.
            return NewData.Raw.Telemetry.Voltage > 0 ? 1 : 0;
        }

        protected override int GD_MaxGears()
        {
            return 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TrackLength()
        {
            // Parses a value of the form "<number> km" with the invariant culture and returns
            // metres. For example "5.89 km" gives 5890. Any other format, or a number that fails
            // to parse, gives 0. GetCarIdxSpeed depends on this value.
            string length = data.GameNewData.Raw.SessionData.WeekendInfo.TrackLength;
            if (length.EndsWith(" km"))
            {
                double km = 0.0;
                if (double.TryParse(length.Replace(" km", ""), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out km))
                {
                    return km * 1000;
                }
            }
            return 0;
        }

        protected override double GD_OrientationPitch()
        {
            // Converts radians to degrees. Pitch and yaw are negated and roll is not, to match the
            // base class's sign convention.
            return -GeometryUtilities.RadianToDegree(data.GameNewData.Raw.Telemetry.Pitch);
        }

        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(data.GameNewData.Raw.Telemetry.Roll);
        }

        protected override double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(data.GameNewData.Raw.Telemetry.Yaw);
        }

        protected override double? GD_AccelerationSway()
        {
            return GetTValue(NewData.Raw.Telemetry, "LatAccel");
        }

        protected override double? GD_AccelerationHeave()
        {
            // Subtracts standard gravity so a car at rest reports about 0 instead of about 9.81.
            return GetTValue(NewData.Raw.Telemetry, "VertAccel") - 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            // Negated so the surge sign follows the base class's convention.
            return -GetTValue(NewData.Raw.Telemetry, "LongAccel");
        }

        /// <summary>
        /// Maps 0 to "N" and -1 to "R". Any other value, including other negative numbers, is shown
        /// as its number.
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0) return "N";
            if (gear == -1) return "R";
            return gear.ToString();
        }

        /// <summary>
        /// Exceptions from stopping the listener are ignored so the event handler is still
        /// detached.
        /// </summary>
        public override void Exit()
        {
            try
            {
                iRacingSDK.iRacing.StopListening();
            }
            catch { }
            iRacingSDK.iRacing.NewData -= IRacing_NewData;
        }

        /// <summary>
        /// Builds a template sample for consumers that need to know the available fields. Session
        /// data comes from an embedded resource, with an empty car-setup chain so setup lookups
        /// find objects rather than null. Telemetry holds every recorded key with its sample value,
        /// and the session dictionary keeps every recorded key with a null value.
        /// </summary>
        public override DataSampleEx GetDataSample()
        {
            SessionData sd = JsonConvert.DeserializeObject<SessionData>(ICarsReader.Properties.Resources.IRacingSessionData);
            sd.CarSetup = new _CarSetup() { Chassis = new _Chassis() { InCarDials = new _InCarDials() { } } };
            var tt = new iRacingSDK.Telemetry();
            foreach (var pair in sampletelemetry)
            {
                var t = pair.Value.GetType();
                tt.Add(pair.Key, pair.Value);
            }
            return new DataSampleEx()
            {
                SessionData = sd,
                Telemetry = tt,
                SessionDataDict = samplesessiondata.ToDictionary(i => i.Key, i => (object)null)
            };
        }

        /// <summary>
        /// Always reports in race; this reader does not tell race from other states here.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        /// <summary>
        /// Runs before DeSerialize reads JSON with TypeNameHandling.All. It scans every "$type"
        /// property in the tree and throws unless the named type resolves to Dictionary&lt;string,
        /// object&gt;, or to a primitive, enum, string or decimal, or to an array of one of these.
        /// Any other type name, or one that cannot be resolved, stops deserialization before an
        /// object of that type is created.
        /// </summary>
        private static void EnsureTelemetryTypes(string json)
        {
            var root = JToken.Parse(json) as JContainer;
            // A JSON scalar at the root has no properties to check.
            if (root == null) return;
            foreach (var p in root.DescendantsAndSelf().OfType<JProperty>().Where(i => i.Name == "$type"))
            {
                var name = (p.Value as JValue)?.Value as string;
                var type = name == null ? null : Type.GetType(name, false);
                var element = type != null && type.IsArray ? type.GetElementType() : type;
                if (element == null || !(type == typeof(Dictionary<string, object>) || element.IsPrimitive || element.IsEnum || element == typeof(string) || element == typeof(decimal)))
                {
                    throw new JsonSerializationException("Unexpected type in telemetry data: " + name);
                }
            }
        }

        /// <summary>
        /// Rebuilds a live sample from storage. Telemetry JSON is read into a dictionary, and each
        /// value is converted to the type of the matching iRacingSDK.Telemetry property. This is
        /// needed because Json.NET yields long and double for plain numbers, while the typed
        /// properties expect float or int.
        /// </summary>
        protected override DataSampleEx DeSerialize(ref DataSampleStorage value)
        {
            EnsureTelemetryTypes(value.Telemetry);
            var telemetrydico = JsonConvert.DeserializeObject<Dictionary<string, object>>(value.Telemetry, new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All,
                NullValueHandling = NullValueHandling.Ignore
            });
            var tt = new iRacingSDK.Telemetry();
            foreach (var pair in telemetrydico)
            {
                PropertyInfo pi = null;
                props.TryGetValue(pair.Key, out pi);
                // A float-typed property gets Convert.ToSingle. An array value for such a key is
                // dropped, not added.
                if (pi != null && pi.PropertyType == typeof(float))
                {
                    if (pair.Value?.GetType().IsArray != true)
                    {
                        tt.Add(pair.Key, Convert.ToSingle(pair.Value));
                    }
                }
                else if (pi != null && pi.PropertyType == typeof(int))
                {
                    tt.Add(pair.Key, Convert.ToInt32(pair.Value));
                }
                else if (pi != null && pi.PropertyType.IsEnum)
                {
                    tt.Add(pair.Key, Convert.ToInt32(pair.Value));
                }
                else
                {
                    tt.Add(pair.Key, pair.Value);
                }
            }
            // Storage that has only a parsed SessionData and no raw text is upgraded by copying
            // its raw text and update counter, so the buffered deserializer always works from raw
            // text.
            if (value.SessionDataRaw == null)
            {
                value.SessionDataInfoUpdate = value.SessionData.InfoUpdate;
                value.SessionDataRaw = value.SessionData.Raw;
            }
            value.SessionData = BufferedDeserializer.DeserialiseSessionInfo(value.SessionDataRaw, value.SessionDataInfoUpdate);
            // Flattens the session tree into dotted keys for SessionDataDict.
            var sdd = ExtractVars(value.SessionData.Dictionnary, new string[0]);
            return new DataSampleEx()
            {
                SessionData = value.SessionData,
                Telemetry = tt,
                SessionDataDict = sdd
            };
        }

        /// <summary>
        /// Reference to the session dictionary last flattened in GetNewRawData, paired with its
        /// result in oldVars. A new dictionary instance triggers a re-flatten, and the same
        /// instance reuses the cached result.
        /// </summary>
        Dictionary<object, object> oldSessionDataDict = null;
        Dictionary<string, object> oldVars = null;

        /// <summary>
        /// Recursively flattens nested Dictionary&lt;object, object&gt; values into dotted paths.
        /// For example, {WeekendInfo: {HeatRacing: "1"}} becomes "WeekendInfo.HeatRacing" = "1".
        /// Only string leaves are kept, so lists and other values are skipped. Because Add is used,
        /// two keys that stringify to the same path throw ArgumentException.
        /// </summary>
        static Dictionary<string, object> ExtractVars(Dictionary<object, object> t2t, IEnumerable<string> Nameparts, Dictionary<string, object> res = null)
        {
            res = res ?? new Dictionary<string, object>();


            foreach(var pair in t2t)
            {                
                var d2d = pair.Value as Dictionary<object, object>;
                if (d2d != null)
                {
                    // Nameparts is extended lazily with Concat, so each branch builds its own
                    // prefix and siblings do not share a mutated list.
                    ExtractVars(d2d, Nameparts.Concat( new[] { pair.Key.ToString() }), res);
                }
                else if(pair.Value is string)
                {
                    res.Add(String.Join(".", Nameparts.Concat(new[] { pair.Key.ToString() })), pair.Value);
                }
            }
            return res;
        }

        protected override int GD_ABSActive()
        {
            // Any positive ABS-active value maps to 1.
            return GetTValue(NewData.Raw.Telemetry, "BrakeABSactive") > 0 ? (int)1 : (int)0;
        }

        protected override int GD_ABSLevel()
        {
            // The presence check keeps the dynamic dcABS read from running when the car has no ABS
            // dial, which yields 0 instead.
            return !(((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("dcABS")) ? (int)0 : (int)NewData.Raw.Telemetry.dcABS;
        }

        protected override double GD_AirTemperature()
        {
            var res = 0.0;
            // Cars or samples without the channel report 0.
            if (((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("AirTemp"))
            {
                res = Convert.ToDouble(((Dictionary<string, object>)NewData.Raw.Telemetry)["AirTemp"]);
            }
            return res;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Telemetry.LapBestLapTime);
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.Telemetry.Brake * 100;
        }

        protected override double? GD_BrakeBias()
        {
            // A missing dial yields 0.0 rather than null.
            if (((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("dcBrakeBias"))
            {
                return Convert.ToDouble(((Dictionary<string, object>)NewData.Raw.Telemetry)["dcBrakeBias"]);
            }
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0;
        }

        protected override double[] GD_CarCoordinates()
        {
            // Only the lap-distance fraction is placed in the first slot; the other two are fixed
            // at 0.
            return new[] { Convert.ToDouble(((Dictionary<string, object>)NewData.Raw.Telemetry)["LapDistPct"]), (0.0), (0.0) };
        }
        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        protected override String GD_CarModel()
        {
            // Matches the player's PlayerCarIdx against the driver list. It returns null when no
            // driver matches.
            return NewData.Raw.SessionData.DriverInfo.Drivers.FirstOrDefault(i => i.CarIdx == Convert.ToInt32(((Dictionary<string, object>)NewData.Raw.Telemetry)["PlayerCarIdx"]))?.CarScreenName;
        }

        protected override String GD_CarId()
        {
            return NewData.Raw.SessionData.DriverInfo.Drivers.FirstOrDefault(i => i.CarIdx == Convert.ToInt32(((Dictionary<string, object>)NewData.Raw.Telemetry)["PlayerCarIdx"]))?.CarPath;
        }

        protected override double GD_Clutch()
        {
            // Inverts the raw clutch, so a raw 0.25 reports 75.
            return 100 - (NewData.Raw.Telemetry.Clutch * 100);
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.Telemetry.LapCompleted;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Telemetry.LapCurrentLapTime);
        }

        /// <summary>
        /// Computes the 1-based sector index from lap position. When the index increases compared
        /// with the previous sample, it also records an estimated time for the sector just left.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            var tp = GD_TrackPositionPercent();

            while (tp > 1) tp = tp - 1;
            while (tp < 0) tp = tp + 1;

            // Picks the last sector whose start is at or before the position, relying on sectors
            // being listed in ascending start order.
            var sector = NewData.Raw.SessionData.SplitTimeInfo.Sectors.LastOrDefault(i => i.SectorStartPct <= tp);
            var res = sector.SectorNum + 1;


            // Only an increase is recorded. Crossing the finish line drops the index back to 1, so
            // no time is written by this branch.
            if (data.OldData != null && data.OldData.CurrentSectorIndex < res)
            {

                var time = GD_CurrentLapTime();

                // Both the sector start and the current position must be within 0.1 of the
                // previous position. Larger jumps, such as after a reset or tow, record nothing.
                if ((sector.SectorStartPct - data.OldData.TrackPositionPercent < 0.1 && tp - data.OldData.TrackPositionPercent < 0.1) )
                {
                    // Adds to the previous lap time the elapsed time multiplied by the lap
                    // fraction from the previous position to the sector start, and stores it under
                    // the previous sector index.
                    var sectortime = TimeSpan.FromSeconds(
                        data.OldData.CurrentLapTime.TotalSeconds + (time - data.OldData.CurrentLapTime).TotalSeconds * (sector.SectorStartPct - data.OldData.TrackPositionPercent)
                        );
                    SetSectorTime(data.OldData.CurrentSectorIndex, sectortime);
                }
            }

            return (int)res;
        }



        public override Dictionary<int, double> GetSectorDefinitions()
        {
            // Keys are 1-based sector numbers and values are start fractions. The result is null
            // when any part of the chain is missing, and duplicate sector numbers would throw.
            return NewData.Raw.SessionData?.SplitTimeInfo?.Sectors?.ToDictionary(i => (int)(i.SectorNum + 1), i => i.SectorStartPct);
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        protected override double? GD_DeltaToSessionBest()
        {
            // Falls back to the delta against the optimal lap when the session-best delta is not
            // flagged valid.
            if (NewData.Raw.Telemetry.LapDeltaToSessionBestLap_OK)
            {
                return NewData.Raw.Telemetry.LapDeltaToSessionBestLap;
            }
            else
            {
                return NewData.Raw.Telemetry.LapDeltaToOptimalLap;
            }
        }

        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            // The value is read through its string form, so any numeric boxing parses. A missing,
            // null or non-numeric value gives 0.
            if (((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("DRS_Status"))
            {
                int status = 0;
                if (Int32.TryParse((((Dictionary<string, object>)NewData.Raw.Telemetry)["DRS_Status"] ?? "").ToString(), out status))
                {
                    // A status above 1 counts as available.
                    if (status > 1)
                    {
                        return 1;
                    }
                    return 0;
                }
            }
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            if (((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("DRS_Status"))
            {
                int status = 0;
                if (Int32.TryParse((((Dictionary<string, object>)NewData.Raw.Telemetry)["DRS_Status"] ?? "").ToString(), out status))
                {
                    // A status above 2 counts as enabled, a stricter threshold than DRS available.
                    if (status > 2)
                    {
                        return 1;
                    }
                    return 0;
                }
            }
            return 0;
        }

        protected override double GD_OilPressure()
        {
            return NewData.Raw.Telemetry.OilPress;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.Telemetry.OilTemp;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.Telemetry.WaterTemp;
        }

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        protected override int GD_Flag_Black()
        {
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Black) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            // Reports the orange flag from the session's repair flag.
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Repair) ? 1 : 0;
        }

        protected override int GD_Flag_Blue()
        {
            // Blue is only reported while green is not also set.
            return (!data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Green)
                && data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Blue)) ? 1 : 0;
        }

        protected override int GD_Flag_Checkered()
        {
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Checkered) ? 1 : 0;
        }

        protected override int GD_Flag_Green()
        {
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Green) ? 1 : 0;
        }

        protected override int GD_Flag_White()
        {
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.White) ? 1 : 0;
        }

        protected override int GD_Flag_Yellow()
        {
            // Any of the static or waving yellow or caution flags counts as yellow.
            return (data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Yellow)
                || data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.YellowWaving)
                || data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Caution)
                || data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.CautionWaving))
                ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.Telemetry.FuelLevel;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.Telemetry.Throttle * 100;
        }

        protected override string GD_Gear()
        {
            // Read by key and converted with Convert.ToInt32, so any numeric boxing of the gear
            // value works. A missing key throws.
            var x = Convert.ToInt32(((Dictionary<string, object>)NewData.Raw.Telemetry)["Gear"]);
            return GetGear(x);
        }

        protected override int GD_IsInPit()
        {
            // Both pit methods use the same on-pit-road flag, so pit box and pit lane are not told
            // apart.
            return (NewData.Raw.Telemetry.OnPitRoad) ? (int)1 : (int)0;
        }

        protected override int GD_IsInPitLane()
        {
            return (NewData.Raw.Telemetry.OnPitRoad) ? (int)1 : (int)0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Telemetry.LapLastLapTime);
        }

        /// <summary>
        /// Derives tank capacity from level and fraction. For example, 30 at a fraction of 0.5
        /// gives 60. A zero or negative fraction returns 0 instead of dividing.
        /// </summary>
        protected override double GD_MaxFuel()
        {
            if (NewData.Raw.Telemetry.FuelLevelPct > 0)
            {
                return NewData.Raw.Telemetry.FuelLevel / NewData.Raw.Telemetry.FuelLevelPct;
            }
            return 0;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.SessionData.DriverInfo.DriverCarRedLine;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        public override bool IsSpectating()
        {
            // The player counts as spectating when the telemetry has no data for the player's car
            // index.
            return !NewData.Raw.Telemetry.HasData(Convert.ToInt32(((Dictionary<string, object>)NewData.Raw.Telemetry)["PlayerCarIdx"]));
        }

        protected override double GD_TrackPositionPercent()
        {
            return NewData.Raw.Telemetry.LapDistPct;
        }

        /// <summary>
        /// Returns the leading number of a text such as "5 clicks", which gives 5. Null or
        /// non-numeric text gives 0. The parse uses the current culture.
        /// </summary>
        public double extractValue(string text)
        {
            double res = 0.0;
            double.TryParse((text ?? "").Split(' ').First(), out res);
            return res;
        }

        /// <summary>
        /// Maps Telemetry property names to their PropertyInfo once per instance. DeSerialize uses
        /// it to find each key's target type.
        /// </summary>
        private Dictionary<string, PropertyInfo> props = typeof(iRacingSDK.Telemetry).GetProperties().ToDictionary(i => i.Name);
        /// <summary>
        /// Last computed speed per car index in km/h. It is returned when a new sample cannot
        /// produce a reliable value, and is cleared on restart, on game-state change and when no
        /// previous sample exists.
        /// </summary>
        private Dictionary<long, double> LastKnownOpponentSpeed = new Dictionary<long, double>();

        /// <summary>
        /// Estimates a car's speed from the change in its lap fraction between the previous and
        /// current samples, using the parsed track length and session time.
        /// </summary>
        private double GetCarIdxSpeed(long carIdx)
        {
            if (OldData?.Raw?.Telemetry == null)
            {
                LastKnownOpponentSpeed.Clear();
                return 0;
            }

            // Abs keeps deltaT positive if session time runs backwards, for example in a replay.
            var deltaT = Math.Abs(NewData.Raw.Telemetry.SessionTime - OldData.Raw.Telemetry.SessionTime);
            var oldDist = OldData.Raw.Telemetry.CarIdxLapDistPct[carIdx];
            var newDist = NewData.Raw.Telemetry.CarIdxLapDistPct[carIdx];
            var deltaDist = newDist - oldDist;
            // Handles crossing the line. Old 0.98 and new 0.02 give 0.04 instead of -0.96. The
            // mirror case, moving backwards over the line, gives a positive distance too. Other
            // backward movement stays negative.
            if (newDist < 0.1 && (oldDist > 0.9))
            {
                deltaDist = Math.Abs(newDist + 1 - oldDist);
            }
            else if (newDist > 0.9 && (oldDist < 0.1))
            {
                deltaDist = Math.Abs(oldDist + 1 - newDist);
            }
            // A change of more than half a lap is treated as a teleport, and the cached speed is
            // returned instead.
            if (deltaDist > 0.5)
            {
                return LastKnownOpponentSpeed.GetValueOrDefault(carIdx, 0);
            }

            if (deltaT <= 0)
            {
                return LastKnownOpponentSpeed.GetValueOrDefault(carIdx, 0);
            }
            // Lap fraction times metres over seconds gives m/s, and 3.6 converts to km/h. For
            // example, 0.001 of a 5000 m track in 0.25 s is 20 m/s, or 72 km/h. If the track
            // length cannot be parsed, the speed is 0.
            var deltaKm = deltaDist * GD_TrackLength() / deltaT * 3.6;

            LastKnownOpponentSpeed[carIdx] = deltaKm;

            return deltaKm;
        }

        protected override List<Opponent> GD_Opponents()
        {
            List<Opponent> res = new List<Opponent>();
            // Uses the session matching the telemetry's SessionNum and falls back to the last
            // listed session.
            var currentSession = NewData.Raw.SessionData.SessionInfo.Sessions.FirstOrDefault(i => i.SessionNum == NewData.Raw.Telemetry.SessionNum) ?? NewData.Raw.SessionData.SessionInfo.Sessions.LastOrDefault();

            // Spectators and pace cars are excluded.
            foreach (var driver in NewData.Raw.SessionData.DriverInfo.Drivers.Where(i => i.IsSpectator <= 0 && !(i.CarIsPaceCar > 0)))
            {
                var resultPos = currentSession.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driver.CarIdx);
                var isHeatRace = (NewData.Raw.SessionDataDict.GetValueOrDefault("WeekendInfo.HeatRacing", "0")?.ToString() == "1");
                // A driver is listed when the telemetry has data for the car or the current
                // session has a result entry for it, so disconnected finishers still appear.
                if (NewData.Raw.Telemetry.HasData((int)driver.CarIdx) || resultPos != null)
                {
                    var o = new Opponent();
                    o.CarName = driver.CarScreenName;
                    o.CarClass = driver.CarClassShortName;
                    o.IsPlayer = driver.CarIdx == Convert.ToInt32(((Dictionary<string, object>)NewData.Raw.Telemetry)["PlayerCarIdx"]);
                    // A negative lap fraction means no position, so the coordinates are left null.
                    o.Coordinates = NewData.Raw.Telemetry.CarIdxLapDistPct[driver.CarIdx] < 0 ? null : new double[] { NewData.Raw.Telemetry.CarIdxLapDistPct[driver.CarIdx], 0, 0 };
                    o.Name = driver.UserName;
                    o.CarNumber = driver.CarNumber;
                    o.Position = (int)(currentSession.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driver.CarIdx)?.Position ?? 0);
                    o.BestLapTime = TimeSpan.FromSeconds(currentSession.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driver.CarIdx)?.FastestTime ?? 0);
                    o.IsCarInPit = NewData.Raw.Telemetry.CarIdxOnPitRoad[driver.CarIdx];
                    o.IsCarInPitLane = NewData.Raw.Telemetry.CarIdxOnPitRoad[driver.CarIdx];
                    o.IsConnected = NewData.Raw.Telemetry.HasData((int)driver.CarIdx);
                    // Completed laps plus one gives the lap in progress.
                    o.CurrentLap = NewData.Raw.Telemetry.CarIdxLapCompleted[driver.CarIdx] + 1;
                    o.TrackPositionPercent = NewData.Raw.Telemetry.CarIdxLapDistPct[driver.CarIdx];
                    o.LastLapTime = TimeSpan.FromSeconds(resultPos?.LastTime ?? 0);
                    // Called once per listed driver per sample, which keeps LastKnownOpponentSpeed
                    // current for each car.
                    o.Speed = GetCarIdxSpeed(driver.CarIdx);
                    o.BestLapSector1 = null;
                    o.BestLapSector2 = null;
                    o.BestLapSector3 = null;
                    o.LastLapSector1 = null;
                    o.LastLapSector2 = null;
                    o.LastLapSector3 = null;
                    o.IRacing_IRating = driver.IRating;
                    res.Add(o);

                }

            }

            return res;
        }

        public override int? GD_SpotterCarLeft()
        {
            // The car is reported on the left for a single car left, cars on both sides, or two
            // cars left.
            return ((double)GetTValue(NewData.Raw.Telemetry, "CarLeftRight")).In(irsdk_LRCarLeft, irsdk_LRCarLeftRight, irsdk_LR2CarsLeft) ? 1 : 0;
        }

        public override int? GD_SpotterCarRight()
        {
            // The car is reported on the right for a single car right, cars on both sides, or two
            // cars right.
            return ((double)GetTValue(NewData.Raw.Telemetry, "CarLeftRight")).In(irsdk_LRCarRight, irsdk_LRCarLeftRight, irsdk_LR2CarsRight) ? 1 : 0;
        }

        protected override int GD_PitLimiterOn()
        {
            return NewData.Raw.Telemetry.EngineWarnings.HasFlag(iRacingSDK.EngineWarnings.PitSpeedLimiter) ? (int)1 : (int)0;
        }

        protected override int GD_Position()
        {
            // This is a direct unbox, so the stored value must be a boxed int. A long or missing
            // value throws.
            return (int)((Dictionary<string, object>)NewData.Raw.Telemetry)["PlayerCarPosition"];
        }

        protected override double GD_RoadTemperature()
        {
            var res = 0.0;
            if (((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("TrackTempCrew"))
            {
                res = Convert.ToDouble(((Dictionary<string, object>)NewData.Raw.Telemetry)["TrackTempCrew"]);
            }
            return res;
        }

        protected override double GD_Rpms()
        {
            // RPM below 300 is reported as 0. The value is truncated to an integer.
            return ((int)NewData.Raw.Telemetry.RPM > 300) ? (int)NewData.Raw.Telemetry.RPM : (int)0;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpanFromSeconds((float)NewData.Raw.Telemetry.SessionTimeRemain);
        }

        protected override string GD_SessionTypeName()
        {
            // Falls back to the weekend event type when no session matches SessionNum.
            var session = NewData.Raw.SessionData.SessionInfo.Sessions.FirstOrDefault(s => s.SessionNum == NewData.Raw.Telemetry.SessionNum);

            if (session != null)
                return session.SessionType;
            return NewData.Raw.SessionData.WeekendInfo.EventType;
        }

        protected override double GD_SpeedKmh()
        {
            // Converts m/s to km/h, so 10 m/s becomes 36.
            return NewData.Raw.Telemetry.Speed * 3.6;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }

        protected override int GD_TCLevel()
        {
            // As with ABS, the presence check avoids the dynamic read when the car has no
            // traction-control dial.
            return !(((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("dcTractionControl")) ? (int)0 : (int)NewData.Raw.Telemetry.dcTractionControl;
        }

        protected override int GD_TotalLaps()
        {
            int laps = 0;
            // Indexes the session list by SessionNum, so it relies on list position matching the
            // session number. A non-numeric lap count falls back to the telemetry's RaceLaps.
            if (Int32.TryParse(NewData.Raw.SessionData.SessionInfo.Sessions[NewData.Raw.Telemetry.SessionNum].SessionLaps, out laps))
            {
                return laps;
            }
            else
            {
                return NewData.Raw.Telemetry.RaceLaps;
            }
        }

        protected override string GD_TrackConfig()
        {
            return NewData.Raw.SessionData.WeekendInfo.TrackConfigName;
        }

        protected override string GD_TrackName()
        {
            return NewData.Raw.SessionData.WeekendInfo.TrackName;
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            return NewData.Raw.Telemetry.LFtempCM;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.Telemetry.RFtempCM;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.Telemetry.LRtempCM;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.Telemetry.RRtempCM;
        }

        /// <summary>
        /// Inner and outer edges are mirrored per side. Left tyres take CR as inner and CL as
        /// outer, and right tyres take CL as inner and CR as outer. Middle always uses CM.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return NewData.Raw.Telemetry.LFtempCR;
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.Telemetry.LFtempCM;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.Telemetry.LFtempCL;
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.Telemetry.RFtempCL;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.Telemetry.RFtempCM;
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.Telemetry.RFtempCR;
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.Telemetry.LRtempCR;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.Telemetry.LRtempCM;
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.Telemetry.LRtempCL;
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.Telemetry.RRtempCL;
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.Telemetry.RRtempCM;
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.Telemetry.RRtempCR;
        }

        protected override double GD_TyrePressureFrontLeft()
        {
            // Multiplies by 0.145038, the psi-per-kPa factor, so 180 gives about 26.1.
            return NewData.Raw.Telemetry.LFcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.Telemetry.RFcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.Telemetry.LRcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.Telemetry.RRcoldPressure * 0.000145038 * 1000;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        protected override double GD_TyreWearFrontLeft()
        {
            // Scales the middle tread wear reading by 100, so 0.85 becomes 85.
            return NewData.Raw.Telemetry.LFwearM * 100;
        }

        protected override double GD_TyreWearFrontRight()
        {
            return NewData.Raw.Telemetry.RFwearM * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            return NewData.Raw.Telemetry.LRwearM * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return NewData.Raw.Telemetry.RRwearM * 100;
        }

        /// <summary>
        /// Requires lastData to be set, which IsGameRunning confirms only while data is fresh. The
        /// flattened session variables are recomputed only when the session dictionary is a
        /// different instance; otherwise the cached oldVars is reused.
        /// </summary>
        protected override DataSampleEx GetNewRawData()
        {

            var sessionDataDict = lastData.SessionData.Dictionnary;
            if(sessionDataDict != oldSessionDataDict)
            {
                oldVars = ExtractVars(lastData.SessionData.Dictionnary, new string[0]);
                oldSessionDataDict = sessionDataDict;
            }
            return new DataSampleEx()
            {
                SessionData = lastData.SessionData,
                Telemetry = lastData.Telemetry,
                SessionDataDict = oldVars
            };
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return Splits[0];
        }
        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return Splits[1];
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameInMenus()
        {
            // A playing replay is reported as being in menus.
            return NewData.Raw.Telemetry.IsReplayPlaying;
        }

        protected override bool IsGameRunning()
        {
            // The game counts as running while a sample arrived within the last two seconds.
            // Otherwise the stored sample and coordinate points are cleared and the key scan is
            // reset, so the next session starts fresh.
            var res = lastData != null && lastDataDate.AddSeconds(2) > DateTime.Now;
            if (!res)
            {
                lastData = null;
                coordinatesCreator.Clear();
                lastSampleIntegrityCheck = DateTime.MinValue;
            }
            return res;
        }

        /// <summary>
        /// Runs before the GD_ getters. It adds traction-control keys derived from the car setup
        /// when the telemetry lacks them, scans for new sample keys, and adds the current point to
        /// the coordinate builder.
        /// </summary>
        protected override void PreParseData()
        {
            if (!((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("TractionControlSwitch"))
                ((Dictionary<string, object>)NewData.Raw.Telemetry)["TractionControlSwitch"] = NewData.Raw.SessionData?.CarSetup?.Chassis?.InCarDials?.TractionControlSwitch == "ON" ? 1 : 0;
            if (!((Dictionary<string, object>)NewData.Raw.Telemetry).ContainsKey("TractionControlSetting"))
                ((Dictionary<string, object>)NewData.Raw.Telemetry)["TractionControlSetting"] = extractValue(NewData.Raw.SessionData?.CarSetup?.Chassis?.InCarDials?.TractionControlSetting);
            UpdateSampleData();
            coordinatesCreator.AddPoint(GD_TrackName(), GD_TrackConfig(),
                Convert.ToSingle(((Dictionary<string, object>)NewData.Raw.Telemetry)["LapDistPct"]),
                NewData.Raw.Telemetry.YawNorth, NewData.Raw.Telemetry.LapDist, NewData.Raw.Telemetry.RaceLapSector.Sector,
                NewData.Raw.Telemetry.LapCompleted, NewData.Raw.Telemetry.OnPitRoad);
        }

        protected override double[] GD_RelativeCarCoordinates()
        {
            return coordinatesCreator?.lastPoint?.Value;
        }

        /// <summary>
        /// Telemetry is written as indented JSON with type names, so arrays keep their element type
        /// for DeSerialize. Session data is kept as raw text plus its update counter rather than as
        /// JSON.
        /// </summary>
        protected override DataSampleStorage Serialize(ref DataSampleEx value)
        {
            var tt = JsonConvert.SerializeObject(new Dictionary<string, object>(value.Telemetry), Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All,
                NullValueHandling = NullValueHandling.Ignore,
            });


            return new DataSampleStorage()
            {
                SessionDataRaw = value.SessionData.Raw,
                SessionDataInfoUpdate = value.SessionData.InfoUpdate,
                Telemetry = tt
            };
        }

        /// <summary>
        /// Runs on the SDK's notification path, not the reader's. A sample with both session time
        /// and session ID at 0 is ignored, so empty samples do not mark the game as running.
        /// </summary>
        private void IRacing_NewData(DataSample obj)
        {
            if (obj.Telemetry.SessionTime == 0)
                if (obj.Telemetry.SessionUniqueID == 0)
                    return;

            lastData = obj;
            lastDataDate = DateTime.Now;
        }

        /// <summary>
        /// At most every five seconds, it adds any telemetry or session keys not yet recorded, with
        /// their current values, to the sample dictionaries. Changes are saved to disk and
        /// announced through RaiseDataSampleChanged. Existing keys keep their first recorded value.
        /// </summary>
        private void UpdateSampleData()
        {
            if (DateTime.Now > lastSampleIntegrityCheck.AddMilliseconds(5_000))
            {
                bool refreshTele = false;
                bool refreshSession = false;

                lastSampleIntegrityCheck = DateTime.Now;
                var telemetry = NewData.Raw.Telemetry;
                // The lock on the dictionary serializes this merge and save against other code
                // that locks the same dictionary.
                lock(sampletelemetry)
                {
                    bool changed = false;
                    foreach (var key in telemetry.Keys)
                    {
                        if (!sampletelemetry.ContainsKey(key))
                        {
                            sampletelemetry.Add(key, telemetry[key]);
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        refreshTele = true;
                        sampletelemetry.ToSecureJsonFile("PluginsData\\IRacing\\SampleTelemetry.json");
                    }
                }
                var sessionData = NewData.Raw.SessionDataDict;
                lock (samplesessiondata)
                {
                    bool changed = false;
                    foreach (var key in sessionData.Keys)
                    {
                        if (!samplesessiondata.ContainsKey(key))
                        {
                            samplesessiondata.Add(key, sessionData[key]);
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        refreshSession = true;
                        samplesessiondata.ToSecureJsonFile("PluginsData\\IRacing\\SampleSessionData.json");
                    }
                }

                if (refreshSession || refreshTele)
                {
                    if (refreshSession)
                        SimHub.Logging.Current.Info("New Iracing session data discovered, refreshing list.");
                    if (refreshTele)
                        SimHub.Logging.Current.Info("New Iracing telemetry data discovered, refreshing list.");
                    // Raised once even when both lists changed, after both files are saved.
                    RaiseDataSampleChanged(NewData.Raw);
                }
            }
        }

        /// <summary>
        /// Lists which feedback channels GD_FeedbackData fills for this game.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = true,
                RPM = true,
                WheelsRumble = true,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                YawPitchRoll = true,
                Velocity = true,
                Sway = true,
                ABSActive = true
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Motion channels are filled only while running above 1 km/h with a previous sample.
            // Otherwise they keep the defaults of a new FeedbackData.
            var moving = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;

            // force feedbacks
            FeedbackData fd = new FeedbackData();

            fd.DefaultMaxSpeed = 150;

            var tele = NewData?.Raw?.Telemetry;
            // Gear grinding is reported whenever the game runs and telemetry exists, even when
            // stationary.
            fd.GearGrinding = (data.GameRunning && tele != null) ? GetTValue(tele, "ShiftGrindRPM") : 0.0f;

            if (moving)
            {
                fd.ABSActive = GD_ABSActive();

                // Each shock velocity tries the plain channel name first, then the alternate name.
                var suspVLF = GetTValue(tele, "LFshockVel", "LFSHshockVel");
                var suspVRF = GetTValue(tele, "RFshockVel", "RFSHshockVel");
                var suspVLR = GetTValue(tele, "LRshockVel", "LRSHshockVel");
                var suspVRR = GetTValue(tele, "RRshockVel", "RRSHshockVel");
                var suspVFR = GetTValue(tele, "CFshockVel", "CFSHshockVel");

                var wheelRumbleLF = GetTValue(tele, "TireLF_RumblePitch");
                var wheelRumbleRF = GetTValue(tele, "TireRF_RumblePitch");
                var wheelRumbleLR = GetTValue(tele, "TireLR_RumblePitch");
                var wheelRumbleRR = GetTValue(tele, "TireRR_RumblePitch");


                // When the centre-front shock moves and a front-corner value is exactly 0, that
                // corner takes the centre value, so cars with a centre-front shock still drive
                // both front channels.
                if (suspVFR > 0)
                {
                    if (suspVLF == 0)
                    {
                        suspVLF += suspVFR;
                    }

                    if (suspVRF == 0)
                    {
                        suspVRF += suspVFR;
                    }
                }
                var suspVelocities = new double[] { suspVLF, suspVRF, suspVLR, suspVRR };
                for (int i = 0; i < 4; i++)
                {
                    fd.SuspensionVelocity[i] = suspVelocities[i];
                }
                var wheelRumbles = new double[] { wheelRumbleLF, wheelRumbleRF, wheelRumbleLR, wheelRumbleRR };
                for (int i = 0; i < 4; i++)
                {
                    // Rumble is reduced to on or off: any positive pitch gives 1.
                    fd.WheelRumble[i] = wheelRumbles[i] > 0 ? 1 : 0;
                }

                fd.VelocityX = (double)GetTValue(tele, "VelocityX");
                fd.VelocityY = (double)GetTValue(tele, "VelocityY");
                fd.VelocityZ = (double)GetTValue(tele, "VelocityZ");
                fd.VerticalAcceleration = GetTValue(tele, "VertAccel");
                fd.LongitudinalAcceleration = GetTValue(tele, "LongAccel");
                fd.LateralAcceleration = GetTValue(tele, "LatAccel");
            }

            return fd;
        }

        /// <summary>
        /// Returns the first listed name whose value is a float, a double, or a non-empty array of
        /// either; arrays give element 0. A key that exists with any other type is skipped for the
        /// next name. If no name matches, the result is 0.
        /// </summary>
        static float GetTValue(iRacingSDK.Telemetry t, params string[] tnames)
        {
            foreach (var key in tnames)
            {
                object val;
                if (t.TryGetValue(key, out val))
                {
                    if (val is float) return (float)val;
                    if (val is double) return (float)(double)val;
                    if (val is double[] && ((double[])val).Length > 0) return (float)((double[])val)[0];
                    if (val is float[] && ((float[])val).Length > 0) return (float)((float[])val)[0];
                }
            }
            return 0;
        }

        /// <summary>
        /// This overload is chosen for a single name because C# prefers it over the params form.
        /// Unlike that form, it also accepts long, int and bool, with true becoming 1. A missing
        /// key or other type gives 0.
        /// </summary>
        static float GetTValue(iRacingSDK.Telemetry t, string tname)
        {
            object val;
            if (t.TryGetValue(tname, out val))
            {
                if (val is float) return (float)val;
                if (val is double) return (float)(double)val;
                if (val is double[] && ((double[])val).Length > 0) return (float)((double[])val)[0];
                if (val is float[] && ((float[])val).Length > 0) return (float)((float[])val)[0];
                if (val is long) return (long)val;
                if (val is int) return (int)val;
                if (val is bool) return (bool)val ? 1 : 0;
            }
            return 0;
        }
    }
}
