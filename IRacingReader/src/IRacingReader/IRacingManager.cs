/*
 * Turns live iRacing SDK samples into the host's generic game-data model: player values,
 * opponents, flags, feedback and recorded samples. The SDK's NewData event stores the newest
 * sample and the time it arrived. GetNewRawData wraps that sample and flattens the nested session
 * data into dotted keys. PreParseData swaps in the previous packet when the new one looks
 * corrupted, fills in missing telemetry keys and works out debounced ignition and engine-running
 * states. The GD_ overrides then convert units, flags and per-car arrays, and opponent lap and
 * sector times are interpolated between samples and carried forward through the previous sample's
 * opponent objects. Serialize and DeSerialize store samples as JSON and check every embedded type
 * name before rebuilding typed telemetry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameReaderCommon;
using iRacingSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaltaZa;
using TaltaZa.Extensions;
using static SimHub.Logging;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Globalization;
using ICarsReader;
using GameReaderCommon.Feedback;

namespace IRacingReader
{
    /// <summary>
    /// Game manager for iRacing. Raw SDK samples arrive through an event handler, and the base
    /// class's GD_ hooks read them from NewData and OldData. The class also provides the
    /// game-settings editor and an offline sample built from key lists persisted to PluginsData.
    /// </summary>
    public class IRacingManager : GameManagerBase<DataSampleEx, IDisposable, DataSampleStorage>, IGameSettings
    {
        #region IGameSettings
        // The game's settings screen (session string encoding) writes iRacing's own app.ini: nothing to load or save here.
        public void LoadGameSettings()
        {
        }

        public void SaveGameSettings()
        {
        }

        /// <summary>
        /// Builds a new settings control each time the property is read, so callers get a fresh
        /// instance rather than a shared one.
        /// </summary>
        public System.Windows.Controls.Control SettingsEditControl => new IRacingGameSettingsUI();
        #endregion

        /// <summary>
        /// These mirror the values of the SDK's CarLeftRight telemetry channel. The two spotter
        /// methods test the channel against subsets of them to decide whether a car is alongside on
        /// the left or on the right.
        /// </summary>
        private const int irsdk_LROff = 0;
        private const int irsdk_LRClear = 1;
        private const int irsdk_LRCarLeft = 2;
        private const int irsdk_LRCarRight = 3;
        private const int irsdk_LRCarLeftRight = 4;
        private const int irsdk_LR2CarsLeft = 5;
        private const int irsdk_LR2CarsRight = 6;

        /// <summary>
        /// Reference to the session dictionary flattened most recently. GetNewRawData compares by
        /// reference, so flattening is repeated only when the SDK supplies a different dictionary
        /// object.
        /// </summary>
        private Dictionary<object, object> oldSessionDataDict;
        /// <summary>
        /// Flat dotted-key view of oldSessionDataDict, reused for every sample until the session
        /// dictionary object changes.
        /// </summary>
        private Dictionary<string, object> oldVars;
        /// <summary>
        /// Read by GD_Sector1Time (index 0) and GD_Sector2Time (index 1); holds up to ten sector
        /// splits.
        /// </summary>
        private TimeSpan?[] Splits = new TimeSpan?[10];

        /// <summary>
        /// Subscribes to the SDK before loading the persisted sample key lists. When a file is
        /// missing or deserialises to null, an empty dictionary is used instead, so
        /// UpdateSampleData can lock on it and GetDataSample can enumerate it without null checks.
        /// </summary>
        public IRacingManager()
        {
            iRacing.StartListening();
            iRacing.NewData += IRacing_NewData;

            if (File.Exists(@"PluginsData\IRacing\SampleTelemetry.json"))
                sampletelemetry = JsonExtensions.FromJsonFile<Dictionary<string, object>>(@"PluginsData\IRacing\SampleTelemetry.json");
            if (sampletelemetry == null)
                sampletelemetry = new Dictionary<string, object>();

            if (File.Exists(@"PluginsData\IRacing\SampleSessionData.json"))
                samplesessiondata = JsonExtensions.FromJsonFile<Dictionary<string, object>>(@"PluginsData\IRacing\SampleSessionData.json");
            if (samplesessiondata == null)
                samplesessiondata = new Dictionary<string, object>();

            // Every one of these four events clears gear-ratio state. Session restarts and game
            // start/stop also drop cached opponent speeds, so stale values are not returned later.
            this.SessionRestart += IRacingManager_SessionRestart;
            this.GameStateChanged += IRacingManager_GameStateChanged;
            this.CarChanged += IRacingManager_CarChanged;
            this.TrackChanged += IRacingManager_TrackChanged;
        }

        /// <summary>
        /// Parses the pit speed limit text from the weekend info. For example, "72.00 kph" gives 72
        /// and "45.00 mph" gives 45 × 1.60934 ≈ 72.42. Any other suffix, unparsable text or missing
        /// session data gives null; the empty-string fallback matches neither suffix.
        /// </summary>
        protected override double? GD_PitLimiterSpeed()
        {
            var limit = NewData?.Raw?.SessionData?.WeekendInfo?.TrackPitSpeedLimit ?? "";
            if (limit.EndsWith(" kph", StringComparison.InvariantCultureIgnoreCase) && double.TryParse(limit.Replace(" kph", ""), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double kph))
                return kph;
            if (limit.EndsWith(" mph", StringComparison.InvariantCultureIgnoreCase) && double.TryParse(limit.Replace(" mph", ""), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double mph))
                return mph * 1.60934;
            return null;
        }

        /// <summary>
        /// Reads the player entry that PreParseData copies from the per-car push-to-pass array. The
        /// result is null when that stored value is not a bool, for example when the array was
        /// absent and null was stored.
        /// </summary>
        public override bool? GD_PushToPassActive()
        {
            return NewData.Raw.Telemetry["PlayerP2P_Status"] as bool?;
        }

        /// <summary>
        /// HandbrakeRaw is a 0..1 fraction scaled to percent; GetTValue gives 0 when the channel is
        /// missing.
        /// </summary>
        protected override double GD_Handbrake()
        {
            return GetTValue(this.NewData.Raw.Telemetry, "HandbrakeRaw") * 100;
        }

        /// <summary>
        /// Reflects the debounced ignitionOn flag computed in PreParseData, not a raw telemetry
        /// channel.
        /// </summary>
        [Computed]
        protected override int GD_EngineIgnitionOn()
        {
            return ignitionOn ? 1 : 0;
        }

        /// <summary>
        /// Reflects the debounced engineStarted flag from PreParseData, which is only true while
        /// ignition is also on.
        /// </summary>
        [Computed]
        protected override int GD_EngineStarted()
        {
            return engineStarted ? 1 : 0;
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

        /// <summary>
        /// Converts the weekend TrackLength text to metres, for example "4.01 km" gives 4010. Any
        /// other unit or unparsable text gives 0. GetCarIdxSpeed multiplies lap-fraction deltas by
        /// this value.
        /// </summary>
        [NotAvailable]
        protected override double GD_TrackLength()
        {
            var length = data.GameNewData.Raw.SessionData.WeekendInfo.TrackLength;
            if (length.EndsWith(" km"))
            {
                double km = 0;
                if (double.TryParse(length.Replace(" km", ""), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out km))
                    return km * 1000;
            }
            return 0;
        }

        /// <summary>
        /// Parses the first space-separated token with the current culture. For example, "12
        /// clicks" gives 12, while null, empty or non-numeric text gives 0 because TryParse leaves
        /// 0 on failure.
        /// </summary>
        public double extractValue(string text)
        {
            double.TryParse((text ?? "").Split(' ').First(), out double value);
            return value;
        }

        /// <summary>
        /// The game counts as in menus whenever a replay is playing, so replay frames are not
        /// treated as live driving.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return NewData.Raw.Telemetry.IsReplayPlaying;
        }

        /// <summary>
        /// Telemetry angles are in radians and are converted to degrees. Pitch and yaw are negated
        /// while roll keeps its sign.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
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

        private void IRacingManager_TrackChanged(string newTrack, IGameManager manager)
        {
            ResetGearRatios();
        }

        private void IRacingManager_CarChanged(string newCar, IGameManager manager)
        {
            ResetGearRatios();
        }

        /// <summary>
        /// Clearing the speed cache when the game starts or stops keeps GetCarIdxSpeed from
        /// returning a speed from an earlier run as its fallback.
        /// </summary>
        private void IRacingManager_GameStateChanged(bool running, IGameManager manager)
        {
            LastKnownOpponentSpeed.Clear();
            ResetGearRatios();
        }

        private void IRacingManager_SessionRestart(IGameManager manager)
        {
            LastKnownOpponentSpeed.Clear();
            ResetGearRatios();
        }

        /// <summary>
        /// Maps the SDK gear number to display text: 0 gives "N", -1 gives "R", and any other value
        /// its digits, such as 3 giving "3".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0) return "N";
            if (gear == -1) return "R";
            return $"{gear}";
        }

        /// <summary>
        /// Errors from StopListening are swallowed so that the event handler is always unsubscribed
        /// afterwards.
        /// </summary>
        public override void Exit()
        {
            try
            {
                iRacing.StopListening();
            }
            catch { }
            iRacing.NewData -= IRacing_NewData;
        }

        /// <summary>
        /// Builds a placeholder sample without a running game. Session data comes from an embedded
        /// JSON resource, with an empty car-setup chain added so setup lookups find objects rather
        /// than nulls. Telemetry keys come from the persisted sample: array values are kept, and
        /// scalars are replaced by the default of their runtime type. For example, a stored float
        /// becomes 0f, a bool becomes false and a string or null becomes null.
        /// </summary>
        public override DataSampleEx GetDataSample()
        {
#pragma warning disable JSON002 // Probable JSON string detected
            var ss = JsonConvert.DeserializeObject<SessionData>(ICarsReader.Properties.Resources.IRacingSessionData);
#pragma warning restore JSON002 // Probable JSON string detected
            ss.CarSetup = new _CarSetup
            {
                Chassis = new _Chassis
                {
                    InCarDials = new _InCarDials()
                }
            };
            var tel = new Telemetry(this.sampletelemetry.Count);
            foreach (var item in this.sampletelemetry)
            {
                // Array values are kept as stored so per-car channels keep their length and
                // element type.
                if (item.Value?.GetType().IsArray == true)
                {
                    tel.Add(item.Key, item.Value);
                }
                else
                {
                    // A null stored value falls back to typeof(object), whose default is null.
                    tel.Add(item.Key, this.GetDefaultValue(item.Value?.GetType() ?? typeof(object)));
                }
            }

            // Forces these three channels to float 0, the same type IRacing_NewData stores for
            // live samples.
            tel["LongAccel"] = 0f;
            tel["LatAccel"] = 0f;
            tel["VertAccel"] = 0f;

            return new DataSampleEx
            {
                SessionData = ss,
                Telemetry = tel,
                SessionDataDict = this.samplesessiondata.ToDictionary(i => i.Key, i => (object)null),
                CurrentSessionInfo = new SessionData._SessionInfo._Sessions()
            };
        }

        /// <summary>
        /// Value types get their zero instance through Activator; reference types get null.
        /// </summary>
        private object GetDefaultValue(Type t)
        {
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }

        /// <summary>
        /// Always reports being in a race; no session-type check is made here.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        /// <summary>
        /// Reused by every DeSerialize call to parse session info from the stored raw text and
        /// info-update counter.
        /// </summary>
        private BufferedDeserializer BufferedDeserializer = new BufferedDeserializer();
        /// <summary>
        /// Restores a stored sample. The telemetry JSON is type-checked, deserialised and rebuilt
        /// as typed Telemetry entries. The session is then parsed from its raw text, flattened to
        /// dotted keys, and the current session is chosen by matching SessionNum.
        /// </summary>
        protected override DataSampleEx DeSerialize(ref DataSampleStorage value)
        {

            // The text is parsed once only to validate every $type marker; EnsureTelemetryTypes
            // throws before the type-aware deserialiser below runs on anything not allowed.
            EnsureTelemetryTypes(JToken.Parse(value.Telemetry) as JContainer);
            // Auto type-name handling brings values that were written with a $type, such as typed
            // arrays, back as those types rather than as JSON tokens.
            var tele = JsonConvert.DeserializeObject(value.Telemetry, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto, NullValueHandling = NullValueHandling.Ignore });            
            var telemetryValues = (Dictionary<string, object>)tele;
            var t = new Telemetry(telemetryValues.Count);
            foreach (var item in telemetryValues)
            {
                // Json.NET reads plain numbers as long or double. Each value is converted to the
                // type of the Telemetry property of the same name, so typed accessors such as RPM
                // can unbox it.
                PropertyInfo prop = null;
                this.props.TryGetValue(item.Key, out prop);
                if (prop != null && prop.PropertyType == typeof(float))
                {
                    // Array values for float-typed properties are dropped rather than converted.
                    if (item.Value?.GetType().IsArray != true)
                        t.Add(item.Key, Convert.ToSingle(item.Value));
                }
                else if (prop != null && prop.PropertyType == typeof(int))
                {
                    t.Add(item.Key, Convert.ToInt32(item.Value));
                }
                else if (prop != null && prop.PropertyType.IsEnum)
                {
                    // Enum-typed properties are stored as Int32 rather than as the enum type.
                    t.Add(item.Key, Convert.ToInt32(item.Value));
                }
                else
                {
                    t.Add(item.Key, item.Value);
                }
            }
            // Storage that only has a parsed SessionData object is given its raw text and
            // info-update values first, so the deserialise step below always works from raw text.
            if (value.SessionDataRaw == null)
            {
                value.SessionDataInfoUpdate = value.SessionData.InfoUpdate;
                value.SessionDataRaw = value.SessionData.Raw;
            }
            value.SessionData = BufferedDeserializer.DeserialiseSessionInfo(value.SessionDataRaw, value.SessionDataInfoUpdate);
            // Flattens the session tree with an empty prefix, giving keys such as
            // "WeekendInfo.TrackName".
            var result = ExtractVars(value.SessionData.Dictionnary, new string[] { });
            return new DataSampleEx
            {
                SessionData = value.SessionData,
                Telemetry = t,
                SessionDataDict = result,
                CurrentSessionInfo = value.SessionData.SessionInfo.Sessions.FirstOrDefault(i => i.SessionNum == t.SessionNum),
            };
        }

        /// <summary>
        /// Walks every $type property in the tree. Only Dictionary&lt;string, object&gt; or an
        /// array whose element type is primitive, enum or string is allowed; for example
        /// "System.Single[]" passes and "System.Object[]" fails. A non-string value or a name
        /// Type.GetType cannot resolve also throws. A root that is not a container is returned
        /// without checks.
        /// </summary>
        private static void EnsureTelemetryTypes(JContainer container)
        {
            if (container == null)
                return;
            foreach (var typeProperty in container.Descendants().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                var typeName = typeProperty.Value.Type == JTokenType.String ? (string)typeProperty.Value : null;
                var type = typeName == null ? null : Type.GetType(typeName, false);
                var elementType = type != null && type.IsArray ? type.GetElementType() : null;
                var allowed = type == typeof(Dictionary<string, object>)
                    || (elementType != null && (elementType.IsPrimitive || elementType.IsEnum || elementType == typeof(string)));
                if (!allowed)
                    throw new JsonSerializationException($"Unexpected type in telemetry: {typeName}");
            }
        }

        /// <summary>
        /// Recursively flattens nested session maps into one dictionary of dotted keys. Nested maps
        /// extend the prefix, string leaves are added, and lists of maps get 1-based two-digit
        /// indices. For example, the first driver's name becomes "DriverInfo.Drivers01.UserName".
        /// Non-string scalars and list items that are not maps are skipped. A repeated key makes
        /// Add throw.
        /// </summary>
        private static Dictionary<string, object> ExtractVars(Dictionary<object, object> t2t, IEnumerable<string> Nameparts, Dictionary<string, object> res = null)
        {
            // The shared result dictionary is created only at the top level and passed down
            // through every recursive call.
            res = res ?? new Dictionary<string, object>(2000);
            foreach (var item in t2t)
            {
                if (item.Value is Dictionary<object, object> v)
                {
                    ExtractVars(v, Nameparts.Concat(new[] { item.Key.ToString() }), res);
                }
                else if (item.Value is string s)
                {
                    res.Add(string.Join(".", Nameparts.Concat(new[] { item.Key.ToString() })), item.Value);
                }
                else if (item.Value is List<object> lst)
                {
                    // The index advances for every list item, including skipped non-map items, so
                    // numbering follows list position. From the hundredth item on, the suffix has
                    // three digits.
                    int index = 0;
                    foreach (var lstitem in lst)
                    {
                        if (lstitem is Dictionary<object, object> dic)
                        {
                            ExtractVars(dic, Nameparts.Concat(new[] { item.Key?.ToString() + (index + 1).ToString().PadLeft(2, '0') }), res);
                        }
                        index++;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Any positive BrakeABSactive value counts as active; a missing channel reads as 0.
        /// </summary>
        protected override int GD_ABSActive()
        {
            return GetTValue(this.NewData.Raw.Telemetry, "BrakeABSactive") > 0 ? 1 : 0;
        }

        /// <summary>
        /// The dcABS dial value is truncated to int, for example 3.0 gives 3. A car without the
        /// dial reports 0.
        /// </summary>
        protected override int GD_ABSLevel()
        {
            if (NewData.Raw.Telemetry.ContainsKey("dcABS") == false)
                return 0;
            return (int)NewData.Raw.Telemetry.dcABS;
        }

        protected override double? GD_AccelerationSway()
        {
            return GetTValue(this.NewData.Raw.Telemetry, "LatAccel");
        }

        /// <summary>
        /// Subtracts standard gravity (9.80665 m/s²), so a car at rest reads about 0 instead of 1
        /// g.
        /// </summary>
        protected override double? GD_AccelerationHeave()
        {
            return GetTValue(this.NewData.Raw.Telemetry, "VertAccel") - 9.80665;
        }

        /// <summary>
        /// Surge is the negated LongAccel value.
        /// </summary>
        protected override double? GD_AccelerationSurge()
        {
            return -GetTValue(this.NewData.Raw.Telemetry, "LongAccel");
        }

        /// <summary>
        /// AirTemp is optional; a missing key gives 0.
        /// </summary>
        protected override double GD_AirTemperature()
        {
            double res = 0;
            if (NewData.Raw.Telemetry.ContainsKey("AirTemp"))
                res = Convert.ToDouble(NewData.Raw.Telemetry["AirTemp"]);
            return res;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        /// <summary>
        /// Lap times arrive as seconds and are converted through the base TimeSpanFromSeconds
        /// helper.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Telemetry.LapBestLapTime);
        }

        /// <summary>
        /// Brake pedal 0..1 scaled to percent.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.Telemetry.Brake * 100;
        }

        /// <summary>
        /// Returns the dcBrakeBias dial value when that channel exists and 0 otherwise.
        /// </summary>
        protected override double? GD_BrakeBias()
        {
            if (NewData.Raw.Telemetry.ContainsKey("dcBrakeBias"))
                return Convert.ToDouble(NewData.Raw.Telemetry["dcBrakeBias"]);
            else if (NewData.Raw.SessionData.Dictionnary.ContainsKey("CarSetup.Chassis.Front.BrakeBias"))
            { }
            return 0;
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

        /// <summary>
        /// Only the first axis is filled, with the 0..1 lap-distance fraction; the other two stay
        /// 0.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[] { Convert.ToDouble(NewData.Raw.Telemetry["LapDistPct"]), 0, 0 };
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

        /// <summary>
        /// Finds the driver entry whose CarIdx matches the player index; the result is null when no
        /// entry matches.
        /// </summary>
        protected override string GD_CarModel()
        {
            return NewData.Raw.SessionData.DriverInfo.Drivers.FirstOrDefault(i => i.CarIdx == GetPlayerCarIDX())?.CarScreenName;
        }

        /// <summary>
        /// Convert.ToInt32 accepts whichever numeric type the telemetry dictionary holds for
        /// PlayerCarIdx.
        /// </summary>
        private int GetPlayerCarIDX()
        {
            return Convert.ToInt32(NewData.Raw.Telemetry["PlayerCarIdx"]);
        }

        protected override string GD_CarId()
        {
            return NewData.Raw.SessionData.DriverInfo.Drivers.FirstOrDefault(i => i.CarIdx == GetPlayerCarIDX())?.CarPath;
        }

        /// <summary>
        /// Inverts the clutch channel, for example a raw 0.25 gives 75 and a raw 1 gives 0.
        /// </summary>
        protected override double GD_Clutch()
        {
            return 100 - NewData.Raw.Telemetry.Clutch * 100;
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
        /// The position is wrapped into 0..1 and matched to the last sector whose start is at or
        /// before it; SectorNum is zero-based, so the result is 1-based. When the index rises from
        /// the previous sample, a split for the finished sector is interpolated. For example, an
        /// old lap time of 30 s at 0.32, a new one of 30.5 s and a sector start of 0.333 give 30 +
        /// 0.5 × 0.013 = 30.0065 s.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            var tp = GD_TrackPositionPercent();
            tp = NormalizeTrackPosition(tp);
            var lastSector = NewData.Raw.SessionData.SplitTimeInfo.Sectors.LastOrDefault(i => i.SectorStartPct <= tp);
            var sectorIndex = lastSector.SectorNum+1;
            if (OldData != null && OldData.CurrentSectorIndex < sectorIndex)
            {
                var currentlapTime = GD_CurrentLapTime();
                // Both differences must be under 0.1 of a lap, so a large jump between samples
                // stores no split.
                if ((lastSector.SectorStartPct - OldData.TrackPositionPercent) < 0.1
                                && (tp - OldData.TrackPositionPercent) < 0.1)
                {
                    TimeSpan split = TimeSpan.FromSeconds(OldData.CurrentLapTime.TotalSeconds + (currentlapTime - OldData.CurrentLapTime).TotalSeconds * (lastSector.SectorStartPct - OldData.TrackPositionPercent));
                    this.SetSectorTime(OldData.CurrentSectorIndex, split);
                }
            }

            return (int)sectorIndex;
        }

        /// <summary>
        /// Wraps a lap fraction into 0..1: 1.25 becomes 0.25 and -0.1 becomes 0.9. Exactly 1 is
        /// left as 1.
        /// </summary>
        private static double NormalizeTrackPosition(double tp)
        {
            while (tp > 1) tp--;
            while (tp < 0) tp++;
            return tp;
        }

        /// <summary>
        /// Maps the 1-based sector number to its start fraction. The result is null when any part
        /// of the session chain is missing.
        /// </summary>
        public override Dictionary<int, double> GetSectorDefinitions()
        {
            return NewData.Raw?.SessionData?.SplitTimeInfo?.Sectors?.ToDictionary(i => (int)i.SectorNum + 1, i => i.SectorStartPct);
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        /// <summary>
        /// Uses the session-best delta while the SDK marks it valid, and otherwise falls back to
        /// the delta to the optimal lap.
        /// </summary>
        protected override double? GD_DeltaToSessionBest()
        {
            if (NewData.Raw.Telemetry.LapDeltaToSessionBestLap_OK)
                return NewData.Raw.Telemetry.LapDeltaToSessionBestLap;

            return NewData.Raw.Telemetry.LapDeltaToOptimalLap;
        }

        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            // DRS_Status is parsed from its string form. DRS counts as available above 1 and as
            // enabled above 2, so status 2 gives available 1 and enabled 0, and status 3 gives
            // both 1.
            if (NewData.Raw.Telemetry.ContainsKey("DRS_Status"))
            {
                int status = 0;
                if (int.TryParse((NewData.Raw.Telemetry["DRS_Status"] ?? "").ToString(), out status))
                    return status > 1 ? 1 : 0;
            }
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            if (NewData.Raw.Telemetry.ContainsKey("DRS_Status"))
            {
                int status = 0;
                if (int.TryParse((NewData.Raw.Telemetry["DRS_Status"] ?? "").ToString(), out status))
                    return status > 2 ? 1 : 0;
            }
            return 0;
        }

        protected override double GD_OilPressure()
        {
            // Multiplies by 14.5038, the bar-to-psi factor.
            return NewData.Raw.Telemetry.OilPress * 14.5038;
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
            // The orange flag is taken from the SDK's Servicible session flag.
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Servicible) ? 1 : 0;
        }

        protected override int GD_Flag_Blue()
        {
            // Blue is reported only when the green flag is not set at the same time.
            if (!data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Green) && data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Blue))
                return 1;
            return 0;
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
            // Any of the four yellow or caution variants, waving or not, raises the yellow flag.
            if (data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Yellow)
                || data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Caution)
                || data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.YellowWaving)
                || data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.caution_waving)
            )
                return 1;
            return 0;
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
            return GetGear(Convert.ToInt32(NewData.Raw.Telemetry["Gear"]));
        }

        protected override int GD_IsInPit()
        {
            // Counts as in the pit only when the player's per-car track surface is the pit stall;
            // being on pit road alone is reported by GD_IsInPitLane.
            return this.NewData.Raw.Telemetry.CarIdxTrackSurface.ItemAtIndexOrDefault(GetPlayerCarIDX()) == TrackLocation.InPitStall ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return this.NewData.Raw.Telemetry.OnPitRoad ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Telemetry.LapLastLapTime);
        }

        protected override double GD_MaxFuel()
        {
            // Derives tank capacity from level and fill fraction, for example 30 L at 0.5 gives 60
            // L. A zero fraction returns 0 so there is no division by zero.
            if (NewData.Raw.Telemetry.FuelLevelPct > 0)
                return NewData.Raw.Telemetry.FuelLevel / NewData.Raw.Telemetry.FuelLevelPct;
            else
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

        /// <summary>
        /// The player counts as spectating when the telemetry has no data for the player's car
        /// index.
        /// </summary>
        public override bool IsSpectating()
        {
            return !this.NewData.Raw.Telemetry.HasData(GetPlayerCarIDX());
        }

        protected override double GD_TrackPositionPercent()
        {
            return this.NewData.Raw.Telemetry.LapDistPct;
        }

        /// <summary>
        /// Last computed speed in km/h for each car index. GetCarIdxSpeed returns it when a new
        /// speed cannot be worked out; it is cleared on restart, game start/stop and whenever there
        /// is no previous sample.
        /// </summary>
        Dictionary<long, double> LastKnownOpponentSpeed = new Dictionary<long, double>();
        /// <summary>
        /// Estimates an opponent's speed from the change in lap fraction between the old and new
        /// samples. Crossings of the start/finish line are corrected, for example 0.99 to 0.005
        /// gives 0.015 instead of -0.985. With a 4000 m track and 1 s between samples, that gives
        /// 60 m/s, which is 216 km/h.
        /// </summary>
        private double GetCarIdxSpeed(long carIdx)
        {
            if (OldData?.Raw?.Telemetry == null)
            {
                LastKnownOpponentSpeed.Clear();
                return 0;
            }

            var time = Math.Abs(this.NewData.Raw.Telemetry.SessionTime -  this.OldData.Raw.Telemetry.SessionTime) ;
            var lastpdp = this.OldData.Raw.Telemetry.CarIdxLapDistPct.ItemAtIndexOrDefault((int)carIdx);
            var currentpdp = this.NewData.Raw.Telemetry.CarIdxLapDistPct.ItemAtIndexOrDefault((int)carIdx);
            var pdp = (currentpdp - lastpdp);
            // Handles wraps in both directions; a reverse wrap such as 0.02 to 0.95 also gives a
            // positive delta of 0.07.
            if (currentpdp < 0.1 && lastpdp > 0.9)
                pdp = Math.Abs(currentpdp + 1 - lastpdp);
            else if (currentpdp > 0.9 && lastpdp < 0.1)
                pdp = Math.Abs(lastpdp + 1 - currentpdp);

            // A jump of more than half a lap, or a non-positive time step, reuses the cached speed
            // instead of producing an extreme value.
            if (pdp > 0.5)
                return LastKnownOpponentSpeed.GetValueOrDefault(carIdx);
            if (time <= 0)
                return LastKnownOpponentSpeed.GetValueOrDefault(carIdx);
            var speedms = pdp* GD_TrackLength() / time;
            var speedkmh = speedms * 3.6;
            LastKnownOpponentSpeed[carIdx] = speedkmh;
            return speedkmh;
        }

        public override int? GD_SectorsCount()
        {
            return NewData.Raw.SessionData.SplitTimeInfo.Sectors.Count();
        }

        protected override List<Opponent> GD_Opponents()
        {
            // Per-car push-to-pass arrays are read once; each is null when absent or of another
            // element type.
            int[] P2PCount = NewData.Raw.Telemetry.GetValueOrDefault("CarIdxP2P_Count") as int[];
            bool[] P2PStatus = NewData.Raw.Telemetry.GetValueOrDefault("CarIdxP2P_Status") as bool[];
            var res = new List<Opponent>();
            // Picks the session matching the telemetry SessionNum, falling back to the last listed
            // session.
            var s = NewData.Raw.SessionData.SessionInfo.Sessions.FirstOrDefault(i => i.SessionNum == NewData.Raw.Telemetry.SessionNum) ?? NewData.Raw.SessionData.SessionInfo.Sessions.LastOrDefault();
            // Spectators and pace cars are excluded before any opponent object is built.
            foreach (var driverInfo in NewData.Raw.SessionData.DriverInfo.Drivers.Where(i => i.IsSpectator <= 0 && !(i.CarIsPaceCar > 0L)))
            {
                var rp = s.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driverInfo.CarIdx);
                var isHeatRacing = NewData.Raw.SessionDataDict.GetValueOrDefault("WeekendInfo.HeatRacing", "0")?.ToString() == "1";
                // A car with neither live telemetry nor a results entry is left out entirely.
                if (!NewData.Raw.Telemetry.HasData((int)driverInfo.CarIdx) && (rp == null))
                    continue;

                int[] tyreCode = NewData.Raw.Telemetry.GetValueOrDefault("CarIdxTireCompound") as int[];

                // The previous sample's opponent is found by user name. Its lap start and sector
                // records carry timing state from one sample to the next, and with duplicate names
                // the first match is used.
                var oldop = OldData?.Opponents?.FirstOrDefault(j => j.Name == driverInfo.UserName) as IRacingOpponent;
                var sessionTime = NewData.Raw.Telemetry.SessionTime;
                // Coordinates are null when the car's lap fraction is negative. CurrentLap is
                // completed laps plus one. Position is 0 when the car has no results entry. A
                // class colour such as "0xff00aa" becomes "#FF00AA".
                var op = new IRacingOpponent() { CarName = driverInfo.CarScreenName, CarClass = driverInfo.CarClassShortName,
                    CarClassID = $"{driverInfo.CarClassID}",
                    IsPlayer = driverInfo.CarIdx == GetPlayerCarIDX(),
                    Coordinates = this.NewData.Raw.Telemetry.CarIdxLapDistPct.ItemAtIndexOrDefault((int)driverInfo.CarIdx) < 0 ? null : new double[] { this.NewData.Raw.Telemetry.CarIdxLapDistPct.ItemAtIndexOrDefault((int)driverInfo.CarIdx), 0, 0 },
                    Name = driverInfo.UserName,
                    TeamName = driverInfo.TeamName,
                    CarNumber = driverInfo.CarNumber,
                    Position = (int?)s.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driverInfo.CarIdx)?.Position ?? 0,
                    BestLapTime = TimeSpan.FromSeconds(s.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driverInfo.CarIdx)?.FastestTime ?? 0),
                    IsCarInPit = this.NewData.Raw.Telemetry.CarIdxTrackSurface.ItemAtIndexOrDefault((int)driverInfo.CarIdx) == TrackLocation.InPitStall,
                    IsCarInPitLane = this.NewData.Raw.Telemetry.CarIdxOnPitRoad.ItemAtIndexOrDefault((int)driverInfo.CarIdx),
                    IsConnected = this.NewData.Raw.Telemetry.HasData((int)driverInfo.CarIdx),
                    CurrentLap = this.NewData.Raw.Telemetry.CarIdxLapCompleted.ItemAtIndexOrDefault((int)driverInfo.CarIdx) + 1,
                    TrackPositionPercent = this.NewData.Raw.Telemetry.CarIdxLapDistPct.ItemAtIndexOrDefault((int)driverInfo.CarIdx),
                    LastLapTime = TimeSpan.FromSeconds(rp?.LastTime ?? 0),
                    Speed = GetCarIdxSpeed(driverInfo.CarIdx),
                    refTime = sessionTime,
                    CarClassColor = driverInfo.CarClassColor?.ToUpper()?.Replace("0X" , "#"),
                    ClubName = driverInfo.ClubName,
                    LicenceString = driverInfo.LicString,
                    IRacing_IRating = driverInfo.IRating,
                    FrontTyreCompoundGameCode = tyreCode?.ItemAtIndexOrDefault((int)driverInfo.CarIdx).ToString(),
                    P2PCount = P2PCount?.ItemAtIndexOrDefault((int)driverInfo.CarIdx),
                    P2PStatus = P2PStatus?.ItemAtIndexOrDefault((int)driverInfo.CarIdx) ,
                    LapStart = oldop?.LapStart
                };
                // The current lap time is measured from the interpolated lap start; until a start
                // has been seen it is zero.
                if (op.LapStart.HasValue)
                    op.CurrentLapTime = TimeSpan.FromSeconds(sessionTime - op.LapStart.Value);
                else
                    op.CurrentLapTime = TimeSpan.Zero;
                // Sector records are carried by reference from the previous opponent, so updates
                // below change the same objects the previous sample holds.
                op.LastLapSectorTimes = oldop?.LastLapSectorTimes ?? new SectorTimes();

                op.CurrentLapSectorTimes = oldop?.CurrentLapSectorTimes ?? new SectorTimes();
                op.BestLapSectorTimes = oldop?.BestLapSectorTimes ?? new SectorTimes();
                op.PastSectorTimes = oldop?.PastSectorTimes ?? new List<SectorTimes>();

                // Sector detection works the same way as GD_CurrentSectorIndex, using the
                // opponent's wrapped lap fraction.
                var tp = op.TrackPositionPercent;
                tp = NormalizeTrackPosition(tp ?? 0);
                var lastSector = NewData.Raw.SessionData.SplitTimeInfo.Sectors.LastOrDefault(j => j.SectorStartPct <= tp);
                var newSectorIndex = lastSector.SectorNum + 1;
                op.CurrentSectorIndex = (int)newSectorIndex;
                op.CurrentSector = (int)newSectorIndex;

                if (oldop != null)
                {
                    op.CurrentLapSectorTimes = oldop.CurrentLapSectorTimes;
                    op.CurrentLapSectorTimes.SectorsCount = NewData.Raw.SessionData.SplitTimeInfo.Sectors.Count();
                    // On moving into a higher sector, the split is interpolated from the old and
                    // new lap times. It is stored at zero-based slot newSectorIndex - 1, and only
                    // when both lap times are positive.
                    if (oldop.CurrentSectorIndex < op.CurrentSectorIndex)
                    {
                        if (lastSector.SectorStartPct - (tp ?? 0) < 0.1
                            && (tp ?? 0) - (oldop.TrackPositionPercent ?? 0) < 0.1)
                        {
                            if (op.CurrentLapTime > TimeSpan.Zero && oldop.CurrentLapTime > TimeSpan.Zero)
                            {
                                TimeSpan split = TimeSpan.FromSeconds(oldop.CurrentLapTime.Value.TotalSeconds + (op.CurrentLapTime.Value - oldop.CurrentLapTime.Value).TotalSeconds * (lastSector.SectorStartPct - (oldop.TrackPositionPercent ?? 0)));
                                op.CurrentLapSectorTimes.StoreStectorTime((int)newSectorIndex - 1, split);
                                op.CurrentLapSectorTimes.LapNumber = op.CurrentLap ?? -1;
                            }
                        }
                    }

                    // A line crossing is only detected while the current sector starts at 0, the
                    // car was past 0.9 and is now below 0.1.
                    if (lastSector.SectorStartPct == 0)
                    {
                        if (oldop.TrackPositionPercent > 0.9 && tp < 0.1)
                        {
                            if (op.CurrentLapTime > TimeSpan.Zero && oldop.CurrentLapTime > TimeSpan.Zero)
                            {
                                var currentLapTime = op.CurrentLapTime.Value;
                                // Example: old position 0.98 at 88.0 s and new position 0.01 at
                                // 88.3 s give pctOvershoot 0.03, timeOvershoot 10 s per lap,
                                // timeUndershoot 0.2 s and a lap time of 88.2 s.
                                var pctOvershoot = (op.TrackPositionPercent.Value + 1) - oldop.TrackPositionPercent.Value;
                                var timeOvershoot = (op.CurrentLapTime.Value.TotalSeconds - oldop.CurrentLapTime.Value.TotalSeconds) / pctOvershoot;
                                var timeUndershoot = (1 - oldop.TrackPositionPercent.Value) * timeOvershoot;
                                var lapTime = oldop.CurrentLapTime.Value + TimeSpan.FromSeconds(timeUndershoot);

                                // The lap time is stored in the slot after the last sector, at
                                // index equal to the sector count. That record becomes the last
                                // lap and is appended to the lap history.
                                op.CurrentLapSectorTimes.StoreStectorTime(NewData.Raw.SessionData.SplitTimeInfo.Sectors.Count(), lapTime);
                                op.LastLapSectorTimes = op.CurrentLapSectorTimes;
                                op.LastLapSectorTimes.SectorsCount = NewData.Raw.SessionData.SplitTimeInfo.Sectors.Count();
                                op.PastSectorTimes.Add(op.LastLapSectorTimes);
                                op.LapStart = sessionTime - timeUndershoot;
                            }
                            else
                            {
                                // Without valid lap times, for example on the first crossing, the
                                // lap start is estimated by scaling the sample interval by the
                                // fraction travelled. With a 0.5 s interval from 0.98 to 0.01,
                                // that is 0.5 × 0.03 = 0.015 s before the current session time.
                                op.LapStart = sessionTime - (sessionTime - oldop.refTime) * ((1 + NormalizeTrackPosition(op.TrackPositionPercent.Value)) - NormalizeTrackPosition(oldop.TrackPositionPercent.Value));
                            }
                            // A fresh record for the new lap, so the next sector splits do not
                            // overwrite the lap that just finished.
                            op.CurrentLapSectorTimes = new SectorTimes() { SectorsCount = NewData.Raw.SessionData.SplitTimeInfo.Sectors.Count()};
                            op.CurrentLapTime = TimeSpan.FromSeconds(sessionTime - op.LapStart.Value);
                        }
                    }

                }

                // Looks for the most recent history lap whose number equals the results' fastest
                // lap, stores the best lap time in milliseconds in its lap-time slot, and uses
                // that record as the best lap.
                var bestLap = s.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driverInfo.CarIdx)?.FastestLap;
                var bestSector = op.PastSectorTimes.LastOrDefault(j => j.LapNumber == bestLap);
                if (bestSector != null)
                {
                    bestSector.StoreStectorTime(NewData.Raw.SessionData.SplitTimeInfo.Sectors.Count(), op.BestLapTime.TotalMilliseconds);
                    op.BestLapSectorTimes = bestSector;
                }

                // Replaces the results-based last lap time set above with the time from the
                // last-lap sector record, or zero when there is none.
                op.LastLapTime = op.LastLapSectorTimes?.GetLapTime() ?? TimeSpan.Zero;
                // One compound code is applied to both axles; the rear values copy the front.
                op.FrontTyreCompound = GetCompoundLetter(op.FrontTyreCompoundGameCode);
                op.RearTyreCompoundGameCode = op.FrontTyreCompoundGameCode;
                op.RearTyreCompound = op.FrontTyreCompound;
                res.Add(op);
            }
            return res;
        }

        private int? FixP2PCountValue(int v)
        {
            double result = BitConverter.ToDouble(BitConverter.GetBytes(v),0);
            return (int)(result);
        }

        /// <summary>
        /// Maps compound codes "0", "1" and "2" to "S", "M" and "H". Any other code gives an empty
        /// string, and null stays null.
        /// </summary>
        private string GetCompoundLetter(string tyreCompoundCode)
        {
            if (tyreCompoundCode == null)
                return null;
            switch (tyreCompoundCode)
            {
                case "0":
                    return "S";
                case "1":
                    return "M";
                case "2":
                    return "H";
                default:
                    return "";
            }
        }

        public override int? GD_SpotterCarLeft()
        {
            // The channel value is cast to double for the In check. A car counts as on the left
            // for car-left, cars on both sides, or two cars left.
            return ((double)GetTValue(this.NewData.Raw.Telemetry, "CarLeftRight")).In(irsdk_LRCarLeft, irsdk_LRCarLeftRight, irsdk_LR2CarsLeft) ? 1 : 0;
        }

        public override int? GD_SpotterCarRight()
        {
            // A car counts as on the right for car-right, cars on both sides, or two cars right.
            return ((double)GetTValue(this.NewData.Raw.Telemetry, "CarLeftRight")).In(irsdk_LRCarRight, irsdk_LRCarLeftRight, irsdk_LR2CarsRight) ? 1 : 0;
        }

        protected override int GD_PitLimiterOn()
        {
            // The limiter state comes from the EngineWarnings bit field rather than a dedicated
            // channel.
            return this.NewData.Raw.Telemetry.EngineWarnings.HasFlag(EngineWarnings.PitSpeedLimiter) ? 1 : 0;
        }

        protected override int GD_Position()
        {
            return (int)NewData.Raw.Telemetry["PlayerCarPosition"];
        }

        protected override double GD_RoadTemperature()
        {
            // Track temperature comes from the optional TrackTempCrew channel, with 0 when it is
            // missing.
            double res = 0;
            if (NewData.Raw.Telemetry.ContainsKey("TrackTempCrew"))
                res = Convert.ToDouble(NewData.Raw.Telemetry["TrackTempCrew"]);
            return res;
        }

        protected override double GD_Rpms()
        {
            // RPM reads 0 whenever PreParseData has marked the engine as not running; otherwise it
            // is truncated to a whole number.
            if (!engineStarted)
                return 0;
            return (int)(this.NewData.Raw.Telemetry.RPM);
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            return this.TimeSpanFromSeconds((float)this.NewData.Raw.Telemetry.SessionTimeRemain);
        }

        protected override string GD_SessionTypeName()
        {
            // Uses the matching session's type and falls back to the weekend EventType when no
            // session matches.
            var s = NewData.Raw.SessionData.SessionInfo.Sessions.FirstOrDefault(i => i.SessionNum == NewData.Raw.Telemetry.SessionNum);
            if (s != null)
                return s.SessionType;
            return NewData.Raw.SessionData.WeekendInfo.EventType;
        }

        protected override double GD_SpeedKmh()
        {
            // Speed arrives in m/s and is multiplied by 3.6 for km/h.
            return this.NewData.Raw.Telemetry.Speed * 3.6;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }

        protected override int GD_TCLevel()
        {
            // The dcTractionControl dial is optional; cars without it report 0, and values are
            // truncated to int.
            if (NewData.Raw.Telemetry.ContainsKey("dcTractionControl") == false)
                return 0;

            return (int)NewData.Raw.Telemetry.dcTractionControl;
        }

        protected override int GD_TotalLaps()
        {
            // The session list is indexed by the SessionNum position. When the laps text is not an
            // integer, the RaceLaps channel is used instead.
            if(Int32.TryParse(NewData.Raw.SessionData.SessionInfo.Sessions[NewData.Raw.Telemetry.SessionNum].SessionLaps, out int sessionlaps)) {
                return sessionlaps;
            } else {
                return NewData.Raw.Telemetry.RaceLaps;
            }            
        }

        protected override string GD_TrackConfig()
        {
            return this.NewData.Raw.SessionData.WeekendInfo.TrackConfigName;
        }

        protected override string GD_TrackName()
        {
            return this.NewData.Raw.SessionData.WeekendInfo.TrackName;
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        /// <summary>
        /// The single per-corner temperature uses the middle (CM) reading.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return this.NewData.Raw.Telemetry.LFtempCM;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return this.NewData.Raw.Telemetry.RFtempCM;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return this.NewData.Raw.Telemetry.LRtempCM;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return this.NewData.Raw.Telemetry.RRtempCM;
        }

        /// <summary>
        /// On left-side tyres, inner uses CR and outer uses CL; on right-side tyres, inner uses CL
        /// and outer uses CR.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return this.NewData.Raw.Telemetry.LFtempCR;
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return this.NewData.Raw.Telemetry.LFtempCM;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return this.NewData.Raw.Telemetry.LFtempCL;
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return this.NewData.Raw.Telemetry.RFtempCL;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return this.NewData.Raw.Telemetry.RFtempCM;
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return this.NewData.Raw.Telemetry.RFtempCR;
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return this.NewData.Raw.Telemetry.LRtempCR;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return this.NewData.Raw.Telemetry.LRtempCM;
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return this.NewData.Raw.Telemetry.LRtempCL;
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return this.NewData.Raw.Telemetry.RRtempCL;
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return this.NewData.Raw.Telemetry.RRtempCM;
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return this.NewData.Raw.Telemetry.RRtempCR;
        }

        protected override double GD_TyrePressureFrontLeft()
        {
            // Cold pressures are multiplied by 0.145038, the kPa-to-psi factor written as
            // 0.000145038 × 1000.
            return this.NewData.Raw.Telemetry.LFcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return this.NewData.Raw.Telemetry.RFcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return this.NewData.Raw.Telemetry.LRcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return this.NewData.Raw.Telemetry.RRcoldPressure * 0.000145038 * 1000;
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
            // Wear uses the middle (M) reading of each tyre, scaled from 0..1 to percent.
            return this.NewData.Raw.Telemetry.LFwearM * 100;
        }

        protected override double GD_TyreWearFrontRight()
        {
            return this.NewData.Raw.Telemetry.RFwearM * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            return this.NewData.Raw.Telemetry.LRwearM * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return this.NewData.Raw.Telemetry.RRwearM * 100;
        }

        /// <summary>
        /// Wraps the latest stored SDK sample and assumes lastData is set. Flattening the session
        /// tree costs a full walk, so it is repeated only when the session dictionary reference
        /// changes; otherwise the cached flat view is reused.
        /// </summary>
        protected override DataSampleEx GetNewRawData()
        {
            if (lastData.SessionData.Dictionnary != oldSessionDataDict)
            {
                oldVars = ExtractVars(lastData.SessionData.Dictionnary, new string[] { });
                oldSessionDataDict = lastData.SessionData.Dictionnary;
            }
            return new DataSampleEx
            {
                SessionData = lastData.SessionData,
                Telemetry = lastData.Telemetry,
                SessionDataDict = oldVars,
                CurrentSessionInfo = lastData.SessionData.SessionInfo.Sessions.FirstOrDefault(i => i.SessionNum == lastData.Telemetry.SessionNum)
            };
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return this.Splits[0];
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return this.Splits[1];
        }

        protected override bool IsGamePaused()
        {
            // Always reports not paused; pause state is not read from telemetry.
            return false;
        }

        /// <summary>
        /// The game counts as running while a sample arrived in the last 4 seconds. Otherwise
        /// per-run state is reset: the skip counters go back to 9999 so ignition and engine read as
        /// off, the stored sample is dropped, track coordinates are cleared, and the integrity
        /// timer is reset so UpdateSampleData runs on the next sample.
        /// </summary>
        protected override bool IsGameRunning()
        {
            var res = (lastData != null && lastDataDate.AddSeconds(4) > DateTime.UtcNow);
            if(!res)
            {
                ignitionSkip = 9999;
                engineStartedSkip = 9999;
                lastData = null;
                coordinatesCreator.Clear();
                this.ResetGearRatios();
                lastSampleIntegrityCheck = DateTime.MinValue;
            }
            return res;
        }

        private void ResetGearRatios()
        {
        }

        /// <summary>
        /// Count of consecutive samples without the condition. Once a count exceeds 5 the state
        /// turns off, and the 9999 start value means both states begin as off.
        /// </summary>
        private int ignitionSkip = 9999;
        private int engineStartedSkip = 9999;
        private CoordinatesCreator coordinatesCreator = new CoordinatesCreator();
        private bool ignitionOn;
        private bool engineStarted;

        /// <summary>
        /// Telemetry property lookup by name, used by DeSerialize to convert each stored value to
        /// its property's type.
        /// </summary>
        private Dictionary<string, PropertyInfo> props = typeof(Telemetry).GetProperties().ToDictionary(i => i.Name);

        /// <summary>
        /// Number of consecutive packets replaced by the previous one. Only the first replacement
        /// logs an error and a summary is logged when the run ends.
        /// </summary>
        private int badPacketReportCount;
        private DateTime lastSampleIntegrityCheck;
        private Dictionary<string, object> sampletelemetry;
        private Dictionary<string, object> samplesessiondata;
        /// <summary>
        /// Runs on each new sample before the GD_ getters. It swaps in the previous raw packet when
        /// the new one looks corrupted, fills in missing and derived telemetry keys, refreshes the
        /// persisted key lists and track coordinates, and updates the debounced ignition and engine
        /// flags that GD_Rpms and the Computed getters read.
        /// </summary>
        protected override void PreParseData()
        {            
            var rpms = this.NewData.Raw.Telemetry.RPM;
            var corrupted = false;

            // A packet whose three left-rear wear readings are all zero counts as corrupted, but
            // only when there is a previous sample to fall back on.
            if (this.OldData != null && (new[] { NewData.Raw.Telemetry.LRwearL, NewData.Raw.Telemetry.LRwearM, NewData.Raw.Telemetry.LRwearR }).Max() == 0)
            {
                if (badPacketReportCount == 0)
                    Current.Error("Iracing telemetry corrupted (no wear data), using last valid packet");
                corrupted = true;
            }
            // A sudden drop to zero RPM while the previous sample was on track also counts as
            // corrupted.
            if (!corrupted && this.OldData != null && this.OldData.Raw.Telemetry.IsOnTrack && NewData.Raw.Telemetry.RPM == 0 && OldData.Raw.Telemetry.RPM > 0)
            {
                if (badPacketReportCount == 0)
                    Current.Error("Iracing telemetry corrupted (rpm == 0 while on track), using last valid packet");
                corrupted = true;
            }

            // Up to 21 consecutive corrupted packets are replaced, while the count goes from 0 to
            // 20. The next corrupted one is passed through, and the count is logged and reset.
            if (corrupted && badPacketReportCount <= 20)
            {
                NewData.Raw = OldData.Raw;                
                badPacketReportCount++;
            }
            else
            {
                if (badPacketReportCount > 0)
                    Current.Error($"End of Iracing corrupted telemetry, {badPacketReportCount} packets skipped");
                badPacketReportCount = 0;
            }


            //Telemetry fixes
            if (!NewData.Raw.Telemetry.ContainsKey("TractionControlSwitch"))
            {
                // Cars without a traction-control switch channel get one from the setup text:
                // exactly "ON" gives 1 and anything else gives 0.
                NewData.Raw.Telemetry["TractionControlSwitch"] = this.NewData.Raw.SessionData?.CarSetup?.Chassis?.InCarDials?.TractionControlSwitch == "ON" ? 1 : 0;
            }

            if (!NewData.Raw.Telemetry.ContainsKey("TractionControlSetting"))
            {
                // The traction-control setting is taken from the first number of the in-car dial
                // text, or 0 when that is missing.
                NewData.Raw.Telemetry["TractionControlSetting"] = extractValue(this.NewData.Raw.SessionData?.CarSetup?.Chassis?.InCarDials?.TractionControlSetting);
            }
            int[] P2PCount = NewData.Raw.Telemetry.GetValueOrDefault("CarIdxP2P_Count") as int[];
            bool[] P2PStatus = NewData.Raw.Telemetry.GetValueOrDefault("CarIdxP2P_Status") as bool[];

            // The player's push-to-pass values are picked from the per-car arrays by player index,
            // and are null when an array is absent.
            NewData.Raw.Telemetry["PlayerP2P_Count"] = P2PCount?[GetPlayerCarIDX()];
            NewData.Raw.Telemetry["PlayerP2P_Status"] = P2PStatus?[GetPlayerCarIDX()];
            // Set to 0 first so the key exists even when no coordinate point is produced below.
            NewData.Raw.Telemetry["EstimatedLapAltitude"] = 0;

            // Runs after the keys above are injected, so they are included in the persisted sample
            // lists.
            UpdateSampleData();

            var angleMax = GetTValue(NewData.Raw.Telemetry, "SteeringWheelAngleMax");
            var TrackSurface = GetTValue(NewData.Raw.Telemetry, "PlayerTrackSurface"); 
            // Feeds the current track, layout and lap position into the coordinate builder, which
            // keeps points per track. The second value of its latest point is stored as estimated
            // altitude, or null when there is no point.
            coordinatesCreator.AddPoint(this.GD_TrackName(), this.GD_TrackConfig(), Convert.ToSingle(this.NewData.Raw.Telemetry["LapDistPct"]), this.NewData.Raw.Telemetry.YawNorth, this.NewData.Raw.Telemetry.LapDist, this.NewData.Raw.Telemetry.RaceLapSector.Sector, this.NewData.Raw.Telemetry.LapCompleted, this.NewData.Raw.Telemetry.OnPitRoad, this.data.GameNewData.Raw.Telemetry.Pitch);
            NewData.Raw.Telemetry["EstimatedLapAltitude"] = coordinatesCreator.GetLatestPoint()?.Value?[1];

            // Ignition turns off on the sixth consecutive sample with zero voltage and back on as
            // soon as voltage returns.
            if (NewData.Raw.Telemetry.Voltage > 0)
                ignitionSkip = 0;
            else ignitionSkip++;
            if (ignitionSkip > 5)
                this.ignitionOn = false;
            else
                this.ignitionOn = true;

            // Idle RPM defaults to "1" and the electric flag to "0". A value that is not a string,
            // or fails to parse, becomes 0.
            double.TryParse(NewData.Raw.SessionDataDict.GetValueOrDefault("DriverInfo.DriverCarIdleRPM", "1") as string, out double idleRPM);
            double.TryParse(NewData.Raw.SessionDataDict.GetValueOrDefault("DriverInfo.DriverCarIsElectric", "0") as string, out double isEletric);

            bool isStarting = false;
            if (ignitionOn)
            {
                // With ignition on, a stall warning on a car with non-zero idle RPM whose model
                // name lacks "Hybrid" counts as starting only for electric cars. Otherwise any
                // ignition-on sample counts as starting.
                if (this.NewData.Raw.Telemetry.EngineWarnings.HasFlag(EngineWarnings.StallValue) && idleRPM != 0 && !(this.GD_CarModel()?.Contains("Hybrid") ?? false))
                {
                    isStarting = isEletric == 1;
                }
                else
                    isStarting = true;
            }


            if (isStarting)
                engineStartedSkip = 0;
            else
                engineStartedSkip++;
            // The engine is reported as running while starting conditions were seen in the last 6
            // samples, and never while ignition is off.
            if (engineStartedSkip > 5)
                this.engineStarted = false;
            else
                this.engineStarted = this.ignitionOn;



        }

        /// <summary>
        /// Returns the coordinate builder's most recent point, or null when it has none.
        /// </summary>
        protected override double[] GD_RelativeCarCoordinates()
        {
            return coordinatesCreator?.lastPoint?.Value;
        }

        /// <summary>
        /// Telemetry is copied into a plain dictionary and written with Auto type names, so arrays
        /// keep their element types for DeSerialize. The session is stored as raw text plus its
        /// info-update counter instead of the parsed tree.
        /// </summary>
        protected override DataSampleStorage Serialize(ref DataSampleEx value)
        {
            var tele = JsonConvert.SerializeObject(new Dictionary<string, object>(value.Telemetry), Formatting.Indented, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto, NullValueHandling = NullValueHandling.Ignore });
            DataSampleStorage res = new DataSampleStorage()
            {
                SessionDataRaw = value.SessionData.Raw,
                SessionDataInfoUpdate = value.SessionData.InfoUpdate,
                Telemetry = tele
            };

            return res;
        }

        /// <summary>
        /// Written by the SDK event handler and read by IsGameRunning and GetNewRawData; the
        /// timestamp is in UTC.
        /// </summary>
        DateTime lastDataDate;
        iRacingSDK.DataSample lastData;
        /// <summary>
        /// Samples with both session time and session unique id at zero are ignored. The three
        /// acceleration channels are stored as float, with 0 when missing, so later readers and
        /// serialisation see one type.
        /// </summary>
        private void IRacing_NewData(iRacingSDK.DataSample obj)
        {
            if (obj.Telemetry.SessionTime == 0 && obj.Telemetry.SessionUniqueID == 0)
                return;

            obj.Telemetry["VertAccel"] = GetTValue(obj.Telemetry, "VertAccel");
            obj.Telemetry["LongAccel"] = GetTValue(obj.Telemetry, "LongAccel");
            obj.Telemetry["LatAccel"] = GetTValue(obj.Telemetry, "LatAccel");

            lastData = obj;
            lastDataDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Runs at most once every 5 seconds. Telemetry and session keys not yet seen are added
        /// with their first values, each file is rewritten only when its list gained keys, and
        /// listeners are told once per check when anything was added.
        /// </summary>
        private void UpdateSampleData()
        {
            if (DateTime.UtcNow > lastSampleIntegrityCheck.AddMilliseconds(5000))
            {
                var changed = false; var changedSessionValue=false;
                lastSampleIntegrityCheck = DateTime.UtcNow;
                var tel = this.NewData.Raw.Telemetry;
                lock (sampletelemetry)
                {
                    var telchanged = false;
                    foreach (var item in tel.Keys)
                    {
                        if (!sampletelemetry.ContainsKey(item))
                        {
                            sampletelemetry.Add(item, tel[item]);
                            telchanged = true;
                        }
                    }
                    if (telchanged)
                    {
                        changed = true;
                        sampletelemetry.ToSecureJsonFile(@"PluginsData\IRacing\SampleTelemetry.json", false);
                    }
                }

                var ses = this.NewData.Raw.SessionDataDict;
                lock (samplesessiondata)
                {
                    var telchanged = false;
                    foreach (var item in ses.Keys)
                    {
                        if (!samplesessiondata.ContainsKey(item))
                        {
                            samplesessiondata.Add(item, ses[item]);
                            telchanged = true;
                        }
                    }
                    if (telchanged)
                    {
                        changedSessionValue = true;
                        samplesessiondata.ToSecureJsonFile(@"PluginsData\IRacing\SampleSessionData.json", false);
                    }
                }

                if (changedSessionValue || changed)
                {
                    if(changedSessionValue)
                        Current.Info("New Iracing session data discovered, refreshing list." );
                    if (changed)
                        Current.Info("New Iracing telemetry data discovered, refreshing list.");
                    this.RaiseDataSampleChanged(this.NewData.Raw );
                }
            }
        }

        /// <summary>
        /// A fixed set of capabilities: slip, wheel RPS and wheel speed are not offered, and
        /// everything else listed is.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new GameReaderCommon.Feedback.FeedbackCapabilities { 
                Brake = true,
                Gear = true, 
                GearGrinding = true,
                RPM = true, 
                WheelsRumble = true, 
                WheelsOnKerbs = true,
                Speed = true,  
                SuspensionVelocity = true, 
                WheelsSlip = false,  
                WheelsRPS = false, 
                WheelsSpeed = false,  
                Yaw = true, 
                Pitch = true, 
                Roll = true,  
                Sway = true, 
                Surge = true, 
                Heave = true,  
                ABSActive = true,  
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = true
            };
        }

        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {           
            // Per-wheel feedback is only filled when the game is running and a previous sample
            // exists; otherwise only the gear-grinding and on-track values are set.
            bool old = !data.GameRunning || data.GameOldData == null;

            var feedback = new FeedbackData()
            {
                DefaultMaxSpeed = 150,
            };


            var t = this.NewData?.Raw?.Telemetry;
            feedback.GearGrinding = data.GameRunning && t != null ? GetTValue(t, "ShiftGrindRPM") : 0;
            feedback.OnTrack = this.NewData.Raw.Telemetry.IsOnTrack;
            // Each corner's shock velocity uses the first channel found among its per-wheel,
            // alternate and axle-level names, so cars with different suspension layouts still
            // report a value.
            if (!old)
            {
                // Suspension Velocity
                // check if the telemetry has the shock velocity values
                float lfShockVel = GetTValue(t, new string[] { "LFshockVel", "LFSHshockVel", "FROLLshockVel" });
                float rfShockVel = GetTValue(t, new string[] { "RFshockVel", "RFSHshockVel", "FROLLshockVel" });

                float lrShockVel = GetTValue(t, new string[] { "LRshockVel", "LRSHshockVel", "RROLLshockVel" });
                float rrShockVel = GetTValue(t, new string[] { "RRshockVel", "RRSHshockVel", "RROLLshockVel" });

                // A positive centre-front reading replaces a front corner whose own reading is
                // exactly zero.
                float oldVal = GetTValue(t, new string[] { "CFshockVel", "CFSHshockVel" });
                if (oldVal > 0)
                {
                    if (lfShockVel == 0) lfShockVel = lfShockVel + oldVal;
                    if (rfShockVel == 0) rfShockVel = rfShockVel + oldVal;

                }

                // assign the suspension velocity values
                var val = new double[] { lfShockVel, rfShockVel, lrShockVel, rrShockVel };
                for (int i = 0; i < 4; i++)
                {                             
                    feedback.SuspensionVelocity[i] = val[i];
                    feedback.SuspensionVelocityMs[i] = val[i];
                }

                // Rumble or On Kerbs                
                float tireLFRumblePitch = GetTValue(t, "TireLF_RumblePitch");
                float tireRFRumblePitch = GetTValue(t, "TireRF_RumblePitch");
                float tireLRRumblePitch = GetTValue(t, "TireLR_RumblePitch");
                float tireRRRumblePitch = GetTValue(t, "TireRR_RumblePitch");

                // Any positive rumble pitch marks that wheel as rumbling and on a kerb.
                double[] tireRumblePitch = new double[] { tireLFRumblePitch, tireRFRumblePitch, tireLRRumblePitch, tireRRRumblePitch };
                for (int i = 0; i < 4; i++)
                {
                    feedback.WheelRumble[i] = tireRumblePitch[i] > 0 ? 1 : 0;
                    feedback.WheelsOnKerbs[i] = tireRumblePitch[i] > 0;
                }


                // Local Velocity
                float localAccelX = GetTValue(t, "VelocityX");
                float localAccelY = GetTValue(t, "VelocityY");
                float localAccelZ = GetTValue(t, "VelocityZ");


                // The stored accelerations are passed on as-is, with no gravity removal or sign
                // change.
                feedback.VerticalAcceleration = GetTValue(t, "VertAccel");
                feedback.LongitudinalAcceleration = GetTValue(t, "LongAccel");
                feedback.LateralAcceleration = GetTValue(t, "LatAccel");

                // The Y and Z velocity components are negated before being passed to
                // LocalVelocity.
                feedback.LocalVelocity = new LocalVelocity(localAccelX, -localAccelY, -localAccelZ);
            }
            return feedback;
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // Passes the three velocity components to FeedbackData.ToSpeed and multiplies the
            // result by 3.6.
            return GameReaderCommon.Feedback.FeedbackData.ToSpeed(GetTValue(NewData?.Raw?.Telemetry, "VelocityX"), GetTValue(NewData?.Raw?.Telemetry, "VelocityY"), GetTValue(NewData?.Raw?.Telemetry, "VelocityZ")) * 3.6;
        }

        /// <summary>
        /// Tries each name in order and returns the first one holding a float, a double or a
        /// non-empty float or double array; for arrays the first element is used. A key of any
        /// other type falls through to the next name, and 0 is returned when none match. Calls with
        /// one name bind to the single-name overload below.
        /// </summary>
        private static float GetTValue(Telemetry t, params string[] tnames)
        {
            foreach (string tname in tnames)
            {
                object tval0;
                if (t.TryGetValue(tname, out tval0))
                {
                    if (tval0 is float)
                        return (float)tval0;
                    if (tval0 is double)
                        return (float)(double)tval0;
                    if (tval0 is double[] doubles && doubles.Length > 0)
                        return (float)doubles[0];
                    if (tval0 is float[] floats && floats.Length > 0)
                        return (float)floats[0];
                }
            }
            return 0.0f;
        }

        /// <summary>
        /// Handles the same types as the list version, and also long, int and bool, where true
        /// gives 1. Any other type, or a missing key, gives 0.
        /// </summary>
        private static float GetTValue(Telemetry t, string tname)
        {
            // could be float, float[], double, or bool 
            object tval;
            if (t.TryGetValue(tname, out tval))
            {
                if (tval is float)
                    return (float)tval;
                if (tval is double)
                    return (float)(double)tval;
                if (tval is double[])
                {
                    double[] doubles = (double[])tval;
                    if (doubles.Length > 0)
                        return (float)doubles[0];
                }
                if (tval is float[])
                {
                    float[] floats = (float[])tval;
                    if (floats.Length > 0)
                        return (float)floats[0];
                }

                if (tval is long)
                    return (long)tval;
                if (tval is int)
                    return (int)tval;

                if (tval is bool)
                    return (bool)tval ? 1 : 0;
            }
            return 0.0f;
        }

        /// <summary>
        /// Opponent with the per-sample timing state GD_Opponents carries forward: 1-based sector
        /// index, lap history, lap start in session seconds and the session time of its sample. All
        /// but refTime are excluded from JSON.
        /// </summary>
        public class IRacingOpponent : Opponent
        {
            [JsonIgnore]
            internal int CurrentSectorIndex;
            [JsonIgnore]
            internal List<SectorTimes> PastSectorTimes { get; set; }
            [JsonIgnore]
            internal double? LapStart;
            internal double refTime;
        }
    }
}
