/*
 * Presents telemetry motion inputs as a layered view: each snapshot wraps a base IMotionInputData
 * and answers every read from it, except for fifteen acceleration, orientation and local-velocity
 * values that can be overridden locally. Each override sits in a nullable field, so one of those
 * properties returns the stored value once it is set and the base value otherwise. Setters never
 * write to the base. Timing data and the key-data flag belong to the snapshot itself and come
 * either from the base or from constructor arguments. ShallowCopy clones a snapshot with the same
 * base and its current overrides, so later edits on either one stay independent.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Models
{
    /// <summary>
    /// Copy-on-write view over a shared <see cref="IMotionInputData"/> instance.
    /// </summary>
    /// <remarks>
    /// The snapshot keeps a reference to the base instance and only stores values for properties that
    /// are explicitly overridden. Readonly proxies (game state, telemetry metadata, flags, etc.) simply
    /// defer to the base instance.
    /// </remarks>
    internal sealed class MotionInputDataSnapshot : IMotionInputData
    {
        /// <summary>
        /// Source for every value not overridden here. It is read on each access rather than
        /// captured, so non-overridden properties give whatever the base returns at that moment.
        /// </summary>
        private readonly IMotionInputData _base;

        /// <summary>
        /// Null means "not overridden". Any assigned value, including 0, replaces the base value
        /// for that property in this snapshot. No member here sets a field back to null, so an
        /// override lasts for the life of the snapshot and is carried into its copies.
        /// </summary>
        private float? _beltAccelerationSurge;
        private float? _beltAccelerationHeave;
        private float? _beltAccelerationSway;
        private float? _accelerationSurge;
        private float? _accelerationSway;
        private float? _accelerationHeave;
        private float? _orientationPitchDegrees;
        private float? _orientationRollDegrees;
        private float? _orientationYawDegrees;
        private float? _orientationPitchVelocityDegreesPerSecond;
        private float? _orientationRollVelocityDegreesPerSecond;
        private float? _orientationYawVelocityDegreesPerSecond;
        private float? _localVelocityForward;
        private float? _localVelocityLateral;
        private float? _localVelocityUpward;
        /// <summary>
        /// Returns a new snapshot that shares the same base but holds its own copy of the override
        /// fields. The fields are nullable floats, so they are copied by value. Setting
        /// AccelerationSurge to 0.5 on the copy leaves the original returning its own value, and
        /// where neither has an override both still read the base.
        /// </summary>
        public MotionInputDataSnapshot ShallowCopy()
        {
            // The one-argument constructor first loads TimeData, SourceTimeData and IsKeyData from
            // the base. The object initializer then runs and replaces them with this snapshot's
            // values, which may differ from the base's.
            var copy = new MotionInputDataSnapshot(_base)
            {
                TimeData = TimeData,
                SourceTimeData = SourceTimeData,
                IsKeyData = IsKeyData,
                _beltAccelerationSurge = _beltAccelerationSurge,
                _beltAccelerationHeave = _beltAccelerationHeave,
                _beltAccelerationSway = _beltAccelerationSway,
                _accelerationSurge = _accelerationSurge,
                _accelerationSway = _accelerationSway,
                _accelerationHeave = _accelerationHeave,
                _orientationPitchDegrees = _orientationPitchDegrees,
                _localVelocityForward = _localVelocityForward,
                _localVelocityLateral = _localVelocityLateral,
                _localVelocityUpward = _localVelocityUpward,
                _orientationRollDegrees = _orientationRollDegrees,
                _orientationYawDegrees = _orientationYawDegrees,
                _orientationPitchVelocityDegreesPerSecond =
                    _orientationPitchVelocityDegreesPerSecond,
                _orientationRollVelocityDegreesPerSecond = _orientationRollVelocityDegreesPerSecond,
                _orientationYawVelocityDegreesPerSecond = _orientationYawVelocityDegreesPerSecond,
            };

            return copy;
        }

        public float OrientationRollDegrees
        {
            // With the base reporting 3.0 and no override, this returns 3.0. After 1.5 is assigned
            // it returns 1.5, while the base still reports 3.0. Every overridable property in this
            // class follows the same pattern.
            get => _orientationRollDegrees ?? _base.OrientationRollDegrees;
            set => _orientationRollDegrees = value;
        }

        public float OrientationYawDegrees
        {
            get => _orientationYawDegrees ?? _base.OrientationYawDegrees;
            set => _orientationYawDegrees = value;
        }

        public float OrientationPitchVelocityDegreesPerSecond
        {
            get =>
                _orientationPitchVelocityDegreesPerSecond ?? _base.OrientationPitchVelocityDegreesPerSecond;
            set => _orientationPitchVelocityDegreesPerSecond = value;
        }

        public float OrientationRollVelocityDegreesPerSecond
        {
            get => _orientationRollVelocityDegreesPerSecond ?? _base.OrientationRollVelocityDegreesPerSecond;
            set => _orientationRollVelocityDegreesPerSecond = value;
        }

        public float OrientationYawVelocityDegreesPerSecond
        {
            get =>
                _orientationYawVelocityDegreesPerSecond ?? _base.OrientationYawVelocityDegreesPerSecond;
            set => _orientationYawVelocityDegreesPerSecond = value;
        }

        public float LocalVelocityForward
        {
            get => _localVelocityForward ?? _base.LocalVelocityForward;
            set => _localVelocityForward = value;
        }

        public float LocalVelocityLateral
        {
            get => _localVelocityLateral ?? _base.LocalVelocityLateral;
            set => _localVelocityLateral = value;
        }

        public float LocalVelocityUpward
        {
            get => _localVelocityUpward ?? _base.LocalVelocityUpward;
            set => _localVelocityUpward = value;
        }

        /// <summary>
        /// Builds a snapshot whose timing data and key flag come from the arguments instead of the
        /// base. One shared base can therefore back several snapshots that carry different time
        /// data.
        /// </summary>
        public MotionInputDataSnapshot(
            IMotionInputData shared,
            ITimeData timeData,
            ITimeData sourceTimeData,
            bool isKeyData
        )
        {
            _base = shared;
            TimeData = timeData;
            SourceTimeData = sourceTimeData;
            IsKeyData = isKeyData;
        }

        /// <summary>
        /// Captures the base's timing values and key flag once, at construction. Unlike the
        /// pass-through properties, later changes to those values on the base do not show here.
        /// </summary>
        public MotionInputDataSnapshot(IMotionInputData baseData)
        {
            _base = baseData;
            TimeData = baseData.TimeData;
            SourceTimeData = baseData.SourceTimeData;
            IsKeyData = baseData.IsKeyData;
        }

        /// <summary>
        /// Plain settable values held per snapshot rather than overrides of the base; after
        /// construction they never consult the base again.
        /// </summary>
        public ITimeData TimeData { get; set; }
        public ITimeData SourceTimeData { get; set; }
        public bool IsKeyData { get; set; }

        public float BeltAccelerationSurge
        {
            get => _beltAccelerationSurge ?? _base.BeltAccelerationSurge;
            set => _beltAccelerationSurge = value;
        }

        public float BeltAccelerationHeave
        {
            get => _beltAccelerationHeave ?? _base.BeltAccelerationHeave;
            set => _beltAccelerationHeave = value;
        }

        public float BeltAccelerationSway
        {
            get => _beltAccelerationSway ?? _base.BeltAccelerationSway;
            set => _beltAccelerationSway = value;
        }

        public float AccelerationSurge
        {
            get => _accelerationSurge ?? _base.AccelerationSurge;
            set => _accelerationSurge = value;
        }

        public float AccelerationSway
        {
            get => _accelerationSway ?? _base.AccelerationSway;
            set => _accelerationSway = value;
        }

        public float AccelerationHeave
        {
            get => _accelerationHeave ?? _base.AccelerationHeave;
            set => _accelerationHeave = value;
        }

        public float OrientationPitchDegrees
        {
            get => _orientationPitchDegrees ?? _base.OrientationPitchDegrees;
            set => _orientationPitchDegrees = value;
        }

        /// <summary>
        /// The remaining properties are read-only pass-throughs with no local storage, so they
        /// cannot be changed through a snapshot.
        /// </summary>
        public bool IsOffGround => _base.IsOffGround;
        public double TrackPositionPercent => _base.TrackPositionPercent;
        public double TrackLength => _base.TrackLength;
        public bool GameConnected => _base.GameConnected;
        public string GameCode => _base.GameCode;
        public bool GameProcessDetected => _base.GameProcessDetected;
        public bool GamePaused => _base.GamePaused;
        public float UnfilteredAccelerationSway => _base.UnfilteredAccelerationSway;
        public float UnfilteredOrientationPitchDegrees => _base.UnfilteredOrientationPitchDegrees;
        public float UnfilteredAccelerationHeave => _base.UnfilteredAccelerationHeave;
        public float UnfilteredAccelerationSurge => _base.UnfilteredAccelerationSurge;
        /// <summary>
        /// Array properties return the array the base provides, and the snapshot makes no copy.
        /// Element changes made through such an array are seen by anything else holding the same
        /// array.
        /// </summary>
        public float[] WorldCoordinates => _base.WorldCoordinates;
        public float[] SuspensionVelocityMs => _base.SuspensionVelocityMs;
        public double[] WheelsSpeed => _base.WheelsSpeed;
        public double[] WheelsRPS => _base.WheelsRPS;
        public GameData GameData => _base.GameData;
        public float GroundSpeed => _base.GroundSpeed;
        public float DirectTractionLoss => _base.DirectTractionLoss;
        public float PitLimiterSpeed => _base.PitLimiterSpeed;
        public bool PitLimiterOn => _base.PitLimiterOn;
        public bool SpeedLimiterHit => _base.SpeedLimiterHit;
        public bool ABSActive => _base.ABSActive;
        public bool TCActive => _base.TCActive;
        public double RPMs => _base.RPMs;
        public double MaxRPMs => _base.MaxRPMs;
        public double Brake => _base.Brake;
        public double HandBrake => _base.HandBrake;
        public double Throttle => _base.Throttle;
        public double Clutch => _base.Clutch;
        public string Gear => _base.Gear;
        public bool[] WheelsOnKerbs => _base.WheelsOnKerbs;
        public bool IsInPit => _base.IsInPit;
        public bool IsInPitLane => _base.IsInPitLane;
        public bool GearChangeFromInputs => _base.GearChangeFromInputs;
        public bool InCar => _base.InCar;
        public double MinIncomingPitch => _base.MinIncomingPitch;
        public double MaxIncomingPitch => _base.MaxIncomingPitch;
        public int FlightGroundContactsCount => _base.FlightGroundContactsCount;
        public bool FlightIsOnGround => _base.FlightIsOnGround;
        public string VehicleModel => _base.VehicleModel;
        public double OrientationYawChangePerSecond => _base.OrientationYawChangePerSecond;
        public double[] WheelSlip => _base.WheelSlip;
    }
}
