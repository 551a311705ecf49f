/*
 * Publishes a telemetry and session sample through GetValues as named accessors, each casting the
 * object it is given to DataSampleEx and yielding null when the cast or the property fails. Two
 * entries share the name "SessionData": one reads the dictionary, the other the typed session
 * object. Session flags are read from the telemetry "SessionFlags" entry; when it holds an Int32
 * it becomes a SessionFlags value, otherwise 0, and EnumerateEnum expands it under
 * "Telemetry.SessionFlagsDetails".
 */
using GameReaderCommon;
using iRacingSDK;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace IRacingReader
{
    public class DataSampleEx : IExposable
    {
        [RawIgnore]
        public SessionData SessionData { get; set; }
        [RawIgnore]
        public iRacingSDK.SessionData._SessionInfo._Sessions CurrentSessionInfo { get; set; }
        /// <summary>
        /// Null when no SessionData is set.
        /// </summary>
        public object AllSessionData => this.SessionData?.Dictionnary;

        public Telemetry Telemetry { get; set; }

        [RawIgnore]
        [JsonIgnore]
        public GearRatios GearRatios { get; set; }

        [RawIgnore]
        [JsonIgnore]
        public Dictionary<string, object> SessionDataDict { get; set; }

        public IEnumerable<ExposableObject> GetValues()
        {
            yield return new ExposableObject("Telemetry", o => (o as DataSampleEx)?.Telemetry);
            yield return new ExposableObject("SessionData", o => (o as DataSampleEx)?.SessionDataDict);
            yield return new ExposableObject("SessionData", o => (o as DataSampleEx)?.SessionData);
            yield return new ExposableObject("CurrentSessionInfo", o => (o as DataSampleEx)?.CurrentSessionInfo);

            foreach (var item in ExposableObject.EnumerateEnum<SessionFlags>("Telemetry.SessionFlagsDetails",
                o => ((o as DataSampleEx)?.Telemetry?.GetValueOrDefault("SessionFlags", 0) as dynamic) is Int32 sessionFlags ? (SessionFlags)sessionFlags : 0))
            {
                yield return item;
            }

        }
    }
}
