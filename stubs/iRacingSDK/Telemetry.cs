// Stand-in for iRacingSDK.Telemetry (outside assembly, no package): one telemetry sample, the
// variables by name as iRacing publishes them, with typed accessors for the ones the parts read.
using System;
using System.Collections.Generic;

namespace iRacingSDK
{
    public struct LapSector
    {
        public LapSector(int lapNumber, int sector)
        {
            LapNumber = lapNumber;
            Sector = sector;
        }

        public int LapNumber { get; }
        public int Sector { get; }
    }

    public class Telemetry : Dictionary<string, object>
    {
        public Telemetry()
        {
        }

        public Telemetry(int capacity) : base(capacity)
        {
        }

        private T Get<T>(string name)
        {
            if (TryGetValue(name, out var value) && value != null)
            {
                if (value is T t) return t;
                if (typeof(T).IsEnum) return (T)Enum.ToObject(typeof(T), Convert.ToInt32(value));
                if (value is IConvertible) return (T)Convert.ChangeType(value, typeof(T));
            }
            return default(T);
        }

        private T[] GetArray<T>(string name)
        {
            if (TryGetValue(name, out var value) && value is Array array)
            {
                if (array is T[] typed) return typed;
                var res = new T[array.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    var item = array.GetValue(i);
                    res[i] = typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), Convert.ToInt32(item)) : (T)Convert.ChangeType(item, typeof(T));
                }
                return res;
            }
            return new T[0];
        }

        /// <summary>
        /// True while the car is in the world (its CarIdxTrackSurface is not NotInWorld).
        /// </summary>
        public bool HasData(int carIdx)
        {
            var surface = CarIdxTrackSurface;
            return carIdx >= 0 && carIdx < surface.Length && surface[carIdx] != TrackLocation.NotInWorld;
        }

        public double SessionTime => Get<double>("SessionTime");
        public int SessionNum => Get<int>("SessionNum");
        public double SessionTimeRemain => Get<double>("SessionTimeRemain");
        public int SessionUniqueID => Get<int>("SessionUniqueID");
        public SessionFlags SessionFlags => Get<SessionFlags>("SessionFlags");
        public EngineWarnings EngineWarnings => Get<EngineWarnings>("EngineWarnings");
        public bool IsOnTrack => Get<bool>("IsOnTrack");
        public bool IsReplayPlaying => Get<bool>("IsReplayPlaying");
        public bool OnPitRoad => Get<bool>("OnPitRoad");
        public float Speed => Get<float>("Speed");
        public float RPM => Get<float>("RPM");
        public float Throttle => Get<float>("Throttle");
        public float Brake => Get<float>("Brake");
        public float Clutch => Get<float>("Clutch");
        public float FuelLevel => Get<float>("FuelLevel");
        public float FuelLevelPct => Get<float>("FuelLevelPct");
        public float WaterTemp => Get<float>("WaterTemp");
        public float OilTemp => Get<float>("OilTemp");
        public float OilPress => Get<float>("OilPress");
        public float Voltage => Get<float>("Voltage");
        public float Pitch => Get<float>("Pitch");
        public float Roll => Get<float>("Roll");
        public float Yaw => Get<float>("Yaw");
        public float YawNorth => Get<float>("YawNorth");
        public float dcABS => Get<float>("dcABS");
        public float dcTractionControl => Get<float>("dcTractionControl");
        public int LapCompleted => Get<int>("LapCompleted");
        public float LapDist => Get<float>("LapDist");
        public float LapDistPct => Get<float>("LapDistPct");
        public float LapBestLapTime => Get<float>("LapBestLapTime");
        public float LapLastLapTime => Get<float>("LapLastLapTime");
        public float LapCurrentLapTime => Get<float>("LapCurrentLapTime");
        public float LapDeltaToOptimalLap => Get<float>("LapDeltaToOptimalLap");
        public float LapDeltaToSessionBestLap => Get<float>("LapDeltaToSessionBestLap");
        public bool LapDeltaToSessionBestLap_OK => Get<bool>("LapDeltaToSessionBestLap_OK");
        public int RaceLaps => Get<int>("RaceLaps");
        /// <summary>The session the sample belongs to (its split time info gives the sectors).</summary>
        public SessionData SessionData { get; set; }

        /// <summary>
        /// The player's race lap and zero-based sector: the last sector of the split time info
        /// whose start lies at or before LapDistPct.
        /// </summary>
        public LapSector RaceLapSector
        {
            get
            {
                var sector = 0;
                var sectors = SessionData?.SplitTimeInfo?.Sectors ?? new SessionData._SplitTimeInfo._Sectors[0];
                for (int i = 0; i < sectors.Length; i++)
                {
                    if (sectors[i].SectorStartPct <= LapDistPct) sector = i;
                }
                return new LapSector(RaceLaps, sector);
            }
        }
        public float LFtempCL => Get<float>("LFtempCL");
        public float LFtempCM => Get<float>("LFtempCM");
        public float LFtempCR => Get<float>("LFtempCR");
        public float RFtempCL => Get<float>("RFtempCL");
        public float RFtempCM => Get<float>("RFtempCM");
        public float RFtempCR => Get<float>("RFtempCR");
        public float LRtempCL => Get<float>("LRtempCL");
        public float LRtempCM => Get<float>("LRtempCM");
        public float LRtempCR => Get<float>("LRtempCR");
        public float RRtempCL => Get<float>("RRtempCL");
        public float RRtempCM => Get<float>("RRtempCM");
        public float RRtempCR => Get<float>("RRtempCR");
        public float LFwearM => Get<float>("LFwearM");
        public float RFwearM => Get<float>("RFwearM");
        public float LRwearL => Get<float>("LRwearL");
        public float LRwearM => Get<float>("LRwearM");
        public float LRwearR => Get<float>("LRwearR");
        public float RRwearM => Get<float>("RRwearM");
        public float LFcoldPressure => Get<float>("LFcoldPressure");
        public float RFcoldPressure => Get<float>("RFcoldPressure");
        public float LRcoldPressure => Get<float>("LRcoldPressure");
        public float RRcoldPressure => Get<float>("RRcoldPressure");
        public float[] CarIdxLapDistPct => GetArray<float>("CarIdxLapDistPct");
        public int[] CarIdxLapCompleted => GetArray<int>("CarIdxLapCompleted");
        public bool[] CarIdxOnPitRoad => GetArray<bool>("CarIdxOnPitRoad");
        public TrackLocation[] CarIdxTrackSurface => GetArray<TrackLocation>("CarIdxTrackSurface");
    }
}
