/*
 * Carries one frame of game telemetry as motion input: orientation and its rates, accelerations in
 * plain, belt and unfiltered variants, controls, limiter and assist flags, per-wheel data, flight
 * contacts and session state. Setters are internal, so values are filled from inside this assembly
 * while other code reads them through the IMotionInputData contract. Every value property except
 * GameData is serialized by Newtonsoft.Json. ShallowCopy takes a per-frame snapshot in which
 * scalar values are independent of the source but arrays and referenced objects are shared with
 * it.
 */
using GameReaderCommon;

using Newtonsoft.Json;

using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Models
{
    /// <summary>
    ///     Holds game-specific values exposed by the game code.
    /// </summary>
    internal sealed class MotionInputData : IMotionInputData
    {
        #region Src - private effects

        [JsonProperty]
        public bool IsOffGround { get; internal set; }

        [JsonProperty]
        public double TrackPositionPercent { get; internal set; }

        [JsonProperty]
        public double TrackLength { get; internal set; }

        #endregion

        #region Src - gamepad

        [JsonProperty]
        public float OrientationYawDegrees { get; internal set; }

        [JsonProperty]
        public float OrientationPitchDegrees { get; internal set; }

        [JsonProperty]
        public float OrientationRollDegrees { get; internal set; }

        [JsonProperty]
        public float OrientationPitchVelocityDegreesPerSecond { get; internal set; }

        [JsonProperty]
        public float OrientationRollVelocityDegreesPerSecond { get; internal set; }

        [JsonProperty]
        public float OrientationYawVelocityDegreesPerSecond { get; internal set; }

        #endregion

        #region Src - game state

        [JsonProperty]
        public bool GameConnected { get; internal set; }

        [JsonProperty]
        public string GameCode { get; internal set; }

        [JsonProperty]
        public bool GameProcessDetected { get; internal set; }

        #endregion

        [JsonProperty] public bool GamePaused { get; internal set; }

        #region Src - acceleration

        [JsonProperty]
        public float AccelerationSway { get; internal set; }

        [JsonProperty]
        public float AccelerationHeave { get; internal set; }

        [JsonProperty]
        public float AccelerationSurge { get; internal set; }

        #endregion

        #region Src - belt acceleration

        [JsonProperty]
        public float BeltAccelerationSway { get; internal set; }

        [JsonProperty]
        public float BeltAccelerationHeave { get; internal set; }

        [JsonProperty]
        public float BeltAccelerationSurge { get; internal set; }

        #endregion

        #region Src - unfiltered
        [JsonProperty]
        public float UnfilteredAccelerationSway { get; internal set; }
        [JsonProperty]
        public float UnfilteredOrientationPitchDegrees { get; internal set; }
        [JsonProperty]
        public float UnfilteredAccelerationHeave { get; internal set; }
        [JsonProperty]
        public float UnfilteredAccelerationSurge { get; internal set; }
        #endregion

        #region Src - custom

        /// <summary>
        /// Preallocated with three zeroed entries, so it is not null by default; an internal setter
        /// can still replace it with an array of another length.
        /// </summary>
        [JsonProperty]
        public float[] WorldCoordinates { get; internal set; } = new float[3];

        #endregion

        #region Src - game data

        /// <summary>
        /// Kept out of JSON, unlike every other value here, so a serialized frame never includes
        /// the raw game data object.
        /// </summary>
        [JsonIgnore]
        public GameData GameData { get; internal set; }

        #endregion

        [JsonProperty]
        public float GroundSpeed { get; internal set; }

        [JsonProperty]
        public float DirectTractionLoss { get; internal set; }

        [JsonProperty]
        public float PitLimiterSpeed { get; internal set; }

        [JsonProperty]
        public bool PitLimiterOn { get; internal set; }

        [JsonProperty]
        public bool SpeedLimiterHit { get; internal set; }

        [JsonProperty]
        public bool ABSActive { get; internal set; }

        [JsonProperty]
        public bool TCActive { get; internal set; }

        [JsonProperty]
        public double RPMs { get; internal set; }

        [JsonProperty]
        public double MaxRPMs { get; internal set; }

        [JsonProperty]
        public double Brake { get; internal set; }

        [JsonProperty]
        public double HandBrake { get; internal set; }

        [JsonProperty]
        public double Throttle { get; internal set; }

        [JsonProperty]
        public double Clutch { get; internal set; }

        [JsonProperty]
        public string Gear { get; internal set; }

        [JsonProperty]
        public bool IsInPit { get; internal set; }

        [JsonProperty]
        public bool IsInPitLane { get; internal set; }

        /// <summary>
        /// This array and the other per-wheel arrays below start with four zeroed or false entries,
        /// so reading indexes 0 to 3 works before any data arrives.
        /// </summary>
        [JsonProperty]
        public double[] WheelsSpeed { get; internal set; } = new double[4];

        [JsonProperty]
        public double[] WheelsRPS { get; internal set; } = new double[4];

        [JsonProperty]
        public float LocalVelocityForward { get; internal set; }

        [JsonProperty]
        public float LocalVelocityLateral { get; internal set; }

        [JsonProperty]
        public float LocalVelocityUpward { get; internal set; }

        [JsonProperty]
        public bool GearChangeFromInputs { get; internal set; }

        /// <summary>
        /// Has no default and stays null until assigned, unlike TimeData below.
        /// </summary>
        [JsonProperty]
        public ITimeData SourceTimeData { get; internal set; }

        [JsonProperty]
        public float[] SuspensionVelocityMs { get; internal set; } = new float[4];

        [JsonProperty]
        public bool[] WheelsOnKerbs { get; internal set; } = new bool[4];

        [JsonProperty]
        public double[] WheelSlip { get; internal set; } = new double[4];

        [JsonProperty]
        public bool InCar { get; internal set; }

        /// <summary>
        /// Defaults to a TimeData from the parameterless constructor, so DtSeconds is 0 and
        /// ClampedDtSeconds reads 0.002 until a real value is set.
        /// </summary>
        [JsonProperty]
        public ITimeData TimeData { get; internal set; } = new TimeData();

        [JsonProperty]
        public double MinIncomingPitch { get; internal set; }

        [JsonProperty]
        public double MaxIncomingPitch { get; internal set; }

        [JsonProperty]
        public int FlightGroundContactsCount { get; internal set; }

        [JsonProperty]
        public bool FlightIsOnGround { get; internal set; }

        [JsonProperty]
        public string VehicleModel { get; internal set; }

        [JsonProperty]
        public double OrientationYawChangePerSecond { get; internal set; }

        [JsonProperty]
        public bool IsKeyData { get; internal set; }

        /// <summary>
        /// MemberwiseClone copies fields one by one, so the copy and the source share the same
        /// arrays, GameData and time objects; replacing an array on one does not affect the other,
        /// but writing into an element affects both.
        /// </summary>
        public MotionInputData ShallowCopy()
        {
            return (MotionInputData)this.MemberwiseClone();
        }
    }
}
