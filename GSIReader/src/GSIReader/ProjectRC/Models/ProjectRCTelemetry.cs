/*
 * Shape into which Newtonsoft deserializes each Project RC JSON datagram. Public fields are
 * matched to JSON property names, so renaming one leaves it at its default with no error.
 */
using System;

namespace GSIReader.ProjectRC.Models
{
    public class ProjectRCTelemetry
    {
        public float AccelerationLateralMs;
        public float AccelerationForwardMs;
        public float AccelerationUpwardMs;
        public float PitchRadians;
        public float RollRadians;
        public float YawRadians;
        public int BatteryLevel;
        public float SpeedMs;
        public float CoordinatesX;
        public float CoordinatesY;
        public float CurrentLapTime;
        public float LastLaptime;
        public float Sector1time;
        public float Sector2time;
        public float Sector3time;
        public int RacePosition;
        public int RemainingLaps;
        public int LapsCompleted;
        public float ThrottlePercent;
        public float BrakePercent;
        public int Flags;
        public string RaceStartCoutdown;
        public float DistanceInLap;
        public bool InPit;
        public float CurrentLapConsumption;
        public float LastLapConsumption;
        public int EngineMap;
        public int TCLevel;
        public float BestTime;
        public float BestTimeOverall;
        public float GapInFront;
        public float GapBehind;
        public string FrontCarName;
        public string BehindCarName;
        public float RPM;
        public float MaxRPM;
        public float SessionTimeRemaining;
        public bool PitLimiterOn;
        public bool ABSActive;
        public bool TCActive;
        public bool ERSActive;
        public float ERSTimeRemaining;
        /// <summary>
        /// Raw JSON text kept alongside the parsed values. The reader sets it after deserializing,
        /// so any OriginalJson key in the payload is replaced.
        /// </summary>
        [GameReaderCommon.DoNotExpose]
        public string OriginalJson { get; set; }
    }
}
