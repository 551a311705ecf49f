using LFSReader.RBRUdp;
using System;
using System.Numerics;

namespace RBR
{
    /// <summary>
    /// One sample of the game's state as RBRReader reads it, plus what the managers add: the NGP
    /// UDP telemetry and the estimated acceleration.
    /// </summary>
    public class RBRData
    {
        public bool IsRunning { get; set; }
        public bool IsRendering { get; set; }
        public int GameStateId { get; set; }
        public TimeSpan AquisitionTimeStamp { get; set; }

        public int CarModelId { get; set; }
        public string CarModel { get; set; }
        public int TrackId { get; set; }
        public string Track { get; set; }
        public float TrackLength { get; set; }
        public float DistanceFromStart { get; set; }

        public bool RaceEnded { get; set; }
        public float RaceTime { get; set; }
        public float Split1Time { get; set; }
        public float Split2Time { get; set; }

        public bool EngineOn { get; set; }
        public float EngineRPM { get; set; }
        public float CurrentGearUpshiftRpm { get; set; }
        public float SpeedKMH { get; set; }
        public float GroundSpeed { get; set; }
        public string Gear { get; set; }
        public float Throttle { get; set; }
        public float Brake { get; set; }
        public float Clutch { get; set; }
        public float Handbrake { get; set; }
        public float OilPressure { get; set; }
        public float TurboPressureBar { get; set; }
        public float WaterTemperatureCelsius { get; set; }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float XSpeed { get; set; }
        public float YSpeed { get; set; }
        public float ZSpeed { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public float Yaw { get; set; }

        public float WheelSpeedFL { get; set; }
        public float WheelSpeedFR { get; set; }
        public float WheelSpeedRL { get; set; }
        public float WheelSpeedRR { get; set; }

        /// <summary>
        /// Created along with the object, so it is not null unless a caller assigns null.
        /// </summary>
        public RBRCarPhysic CarPhysic { get; set; } = new RBRCarPhysic();

        /// <summary>
        /// Defaults to Vector3.Zero until a manager stores an estimate.
        /// </summary>
        public Vector3 EstimatedAcceleration { get; set; }

        /// <summary>
        /// Because this is a struct, it holds zeros and null segment arrays until an NGP packet has
        /// been stored.
        /// </summary>
        public TelemetryData NGPTelemetry { get; set; }
    }

    public class RBRCarPhysic
    {
        public int NumberOfGears { get; set; }
        public float RPMLimit { get; set; }
    }
}
