/*
 * Holds one iRacing data sample and the helpers around it. DataSampleEx publishes telemetry and
 * session data through named accessors, and adds one entry per SessionFlags member, decoded from
 * the telemetry's SessionFlags value. GearRatios learns a speed-per-rpm ratio for each gear from
 * filtered samples. DataSampleStorage keeps session data, its update counter and its raw text,
 * with telemetry held as a string.
 */
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. Consider declaring as nullable.
using GameReaderCommon;
using iRacingSDK;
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
        public SessionData._SessionInfo._Sessions CurrentSessionInfo { get; set; }

        public object AllSessionData
        {
            get
            {
                return SessionData?.Dictionnary;
            }
        }

        public Telemetry Telemetry { get; set; }

        [RawIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public GearRatios GearRatios { get; set; }

        [RawIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, object> SessionDataDict { get; set; }

        public IEnumerable<ExposableObject> GetValues()
        {
            yield return new ExposableObject("Telemetry", o => (o as DataSampleEx)?.Telemetry);
            yield return new ExposableObject("SessionData", o => (o as DataSampleEx)?.SessionDataDict);
            yield return new ExposableObject("SessionData", o => (o as DataSampleEx)?.SessionData);
            yield return new ExposableObject("CurrentSessionInfo", o => (o as DataSampleEx)?.CurrentSessionInfo);
            foreach (var key in ExposableObject.EnumerateEnum<SessionFlags>("Telemetry.SessionFlagsDetails", o =>
            {
                // A missing sample or missing telemetry yields no flags instead of throwing.
                if(o is not DataSampleEx ds) return (SessionFlags)0;
                if(ds.Telemetry == null) return (SessionFlags)0;
                return (SessionFlags)Convert.ToInt32(ds.Telemetry.GetValueOrDefault("SessionFlags", 0) ?? 0);
            }))
            {
                yield return key;
            }
        }
    }

    public class GearRatios
    {
        public GearRatio[] Ratios { get; set; } = new GearRatio[10];

        public void Add(double speedMPS, double rpms, double maxrpms, string gear, double throttle, double clutch,
            double brake, double steering)
        {
            // Samples are kept only during steady driving: throttle at least 50, clutch and brake
            // at most 5, speed at least 10 m/s, rpm at least 700 and at most 80% of max, and
            // steering within 0.05 either way.
            if (throttle < 50 || clutch > 5 || brake > 5 ||  speedMPS<10 || rpms < 700 || rpms/maxrpms>0.8 || Math.Abs(steering)>0.05 ||rpms<100)
                return;

            var gearIdx = ToGearIdx(gear);

            if (gearIdx >= 0)
            {
                Ratios[gearIdx] = Ratios[gearIdx] ?? new GearRatio();
                Ratios[gearIdx].Add(speedMPS, rpms);
            }
        }

        /// <summary>
        /// Slot 0 is reverse and slots 1 to 9 are forward gears. "N", "0" or any other text maps to
        /// -1 and is ignored.
        /// </summary>
        private static int ToGearIdx(string gear)
        {
            var gearIdx = -1;
            if (gear == "R") gearIdx = 0;
            if (int.TryParse(gear, out var numGear) && numGear > 0 && numGear < 10) gearIdx = numGear;
            return gearIdx;
        }

        internal double? GetMPSPerRPM(string gear)
        {
            var gearIdx = ToGearIdx(gear);

            if (gearIdx >= 0)
            {
                // A ratio is returned only after more than 30 samples, which means at least 31.
                if (Ratios[gearIdx] != null && Ratios[gearIdx].NumSamples > 30)
                {
                    return Ratios[gearIdx].Ratio;
                }
            }
            return null;
        }
    }

    public class GearRatio
    {
        public void Add(double speedMPS, double rpms)
        {
            // Running mean of speed/rpm. Example: with Ratio 0.01 over 2 samples, a sample of 30
            // m/s at 2000 rpm (0.015) gives (0.02 + 0.015) / 3 ≈ 0.01167.
            Ratio = (Ratio * NumSamples + (speedMPS / rpms)) / (++NumSamples);
        }
        public long NumSamples { get; set; }
        public double Ratio { get; set; }
    }

    public class DataSampleStorage
    {
        public SessionData SessionData { get; set; }
        public int SessionDataInfoUpdate { get; set; }
        public string SessionDataRaw { get; set; }
        public string Telemetry { get; set; }
    }
}
