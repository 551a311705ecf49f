/*
 * Read-only view of game-derived inputs for motion effects: connection and pause state,
 * accelerations, orientation, velocities, pedal and engine values, wheel and track data, and
 * timing. Every member is a getter. Members in the snapshot region carry JsonProperty, unlike the
 * members above them.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Contracts
{
    public interface IMotionInputData
    {
        bool GameConnected { get; }

        bool GamePaused { get; }

        string VehicleModel { get; }

        bool GameProcessDetected { get; }

        float AccelerationHeave { get; }

        float AccelerationSurge { get; }

        float AccelerationSway { get; }

        /// <summary>
        /// The contract does not fix this array's length, so callers should check it before
        /// indexing.
        /// </summary>
        float[] SuspensionVelocityMs { get; }
        /// <summary>
        /// Orientation angles are named in degrees and rates in degrees per second.
        /// </summary>
        float OrientationPitchDegrees { get; }

        float OrientationRollDegrees { get; }
        float OrientationPitchVelocityDegreesPerSecond { get; }

        float OrientationRollVelocityDegreesPerSecond { get; }

        float OrientationYawVelocityDegreesPerSecond { get; }
        float OrientationYawDegrees { get; }

        float DirectTractionLoss { get; }

        float GroundSpeed { get; }

        bool ABSActive { get; }

        bool TCActive { get; }

        double RPMs { get; }
        double MaxRPMs { get; }

        double Brake { get; }
        double HandBrake { get; }
        double Throttle { get; }
        double Clutch { get; }
        /// <summary>
        /// Gear is a string, not a number, so comparisons on it are textual.
        /// </summary>
        string Gear { get; }

        /// <summary>
        /// Exposes the whole GameReaderCommon GameData object next to the individual values.
        /// </summary>
        GameReaderCommon.GameData GameData { get; }

        ITimeData TimeData { get; }

        float[] WorldCoordinates { get; }

        float LocalVelocityForward { get; }

        float LocalVelocityLateral { get; }
        float LocalVelocityUpward { get; }

        /// <summary>
        /// One bool per entry; the contract does not fix the array length.
        /// </summary>
        bool[] WheelsOnKerbs { get; }

        bool IsInPitLane { get; }
        bool IsInPit { get; }

        bool IsOffGround { get; }

        bool GearChangeFromInputs { get; }

        float PitLimiterSpeed { get; }
        bool PitLimiterOn { get; }

        string GameCode { get; }

        bool SpeedLimiterHit { get; }

        /// <summary>
        /// Separate from TimeData, though both share the ITimeData shape, so callers must pick the
        /// one they mean.
        /// </summary>
        ITimeData SourceTimeData { get; }

        bool InCar { get; }

        #region snapshot
        /// <summary>
        /// Belt accelerations exist for the same three axes as the plain acceleration members.
        /// </summary>
        [JsonProperty]
        float BeltAccelerationSway { get; }

        [JsonProperty]
        float BeltAccelerationHeave { get; }

        [JsonProperty]
        float BeltAccelerationSurge { get; }

        /// <summary>
        /// Only sway, heave, surge and pitch have Unfiltered counterparts in this contract.
        /// </summary>
        [JsonProperty]
        float UnfilteredAccelerationSway { get; }

        [JsonProperty]
        float UnfilteredOrientationPitchDegrees { get; }

        [JsonProperty]
        float UnfilteredAccelerationHeave { get; }

        [JsonProperty]
        float UnfilteredAccelerationSurge { get; }

        [JsonProperty]
        double TrackPositionPercent { get; }

        [JsonProperty]
        double TrackLength { get; }

        [JsonProperty]
        double MaxIncomingPitch { get; }

        [JsonProperty]
        double MinIncomingPitch { get; }

        [JsonProperty]
        int FlightGroundContactsCount { get; }

        [JsonProperty]
        bool FlightIsOnGround { get; }

        [JsonProperty]
        double[] WheelsSpeed { get; }

        [JsonProperty]
        double[] WheelsRPS { get; }

        [JsonProperty]
        double[] WheelSlip { get; }
        
        [JsonProperty]
        double OrientationYawChangePerSecond { get; }

        [JsonProperty]
        bool IsKeyData { get; }
        #endregion
    }
}
