/*
 * Holds flags saying which telemetry channels and feedback features a game source supplies, plus
 * two calibration rates, a free-text note and a wheel-slip scaling object, and reports every
 * change through INotifyPropertyChanged. Each setter compares the new value with the stored one
 * and returns early when they match, so events fire only on real changes; otherwise it stores the
 * value and raises the event through RaisePropertyChanged and OnPropertyChanged. Yaw, Pitch and
 * Roll also raise events for YawPitchRoll and HasYawPitchOrRoll, which have no fields and are
 * computed from those three. GameFamily and GameFeatures can be changed from outside only through
 * their internal Set methods. Two small types follow: WheelSlipProvider, with two optional scale
 * values, and LocalVelocity, an immutable three-part velocity that can give its speed.
 */
using System;
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace GameReaderCommon.Feedback
{
    public class FeedbackCapabilities : INotifyPropertyChanged
    {
        private GameFamily _gameFamily;
        private bool _ignorePitLaneChangeForMotion;
        private bool _speed;
        private bool _rpm;
        /// <summary>
        /// Brake and Throttle start true, as does _allowWheelsSlipInMotion below; every other flag
        /// starts false, so a new instance reports only these capabilities until a game source sets
        /// more.
        /// </summary>
        private bool _brake = true;
        private bool _throttle = true;
        private bool _gear;
        private bool _gearGrinding;
        private bool _absActive;
        private bool _tcActive;
        private bool _suspensionVelocity;
        private bool _suspensionPosition;
        private bool _directSuspensionFeedback;
        private bool _landingEffect;
        /// <summary>
        /// Both calibration rates are doubles compared with == in their setters, so the early
        /// return happens only when the value is exactly equal.
        /// </summary>
        private double _suspensionVelocityCalibrationRate = 99;
        private bool _wheelsRumble;
        private bool _wheelsOnKerbs;
        private bool _wheelsSlip;
        private bool _wheelsRPS;
        private bool _wheelsSpeed;
        private bool _wheelsSlipDirectMode;
        private bool _wheelsLockDirectMode;
        private bool _wheelSlipUseSimpleBraking;
        private bool _allowWheelsSlipInMotion = true;
        private bool _coordinates;
        private bool _yaw;
        private bool _pitch;
        private bool _roll;
        private bool _surge;
        private bool _sway;
        private bool _heave;
        private double _yawPitchRollCalibrationRate = 99;
        private bool _ammoShot;
        private GameFeatures _gameFeatures;
        private bool _groundSpeed;
        private bool _localVelocity;
        private bool _directTractionLoss;
        private bool _suspensionVelocityPartial;
        private bool _directSuspensionFeedbackMotors;
        private bool _hasTrackLength;
        private bool _hasTrackProgression;
        private bool _rollChangeVelocity;
        private bool _pitchChangeVelocity;
        private bool _yawChangeVelocity;
        private bool _rollChangeVelocityEstimated;
        private bool _pitchChangeVelocityEstimated;
        private bool _yawChangeVelocityEstimated;
        private bool _flightGroundContactsCount;
        private bool _flightIsOnGround;
        private string _motionNotes;
        /// <summary>
        /// Starts as a new instance whose two scales are null, so WheelSlipCalibrationProvider
        /// returns a non-null object until a caller assigns null to it.
        /// </summary>
        private WheelSlipProvider _wheelSlipCalibrationProvider = new WheelSlipProvider();
        private bool _detectLockFromWheelsSpeed;
        private bool _detectLockFromWheelsRPSAndDummyRadius;
        private bool _useGimbleLockSanitizer;

        /// <summary>
        /// Does no work itself; all defaults come from the field initializers above. MotionNotes
        /// starts null.
        /// </summary>
        public FeedbackCapabilities()
        {

        }

        /// <summary>
        /// The field: target puts NonSerialized on the delegate field behind the event, so
        /// formatters that honor the attribute leave the subscriber list out of a serialized
        /// instance.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot turn the call into a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // Each listener gets this instance as sender and the name of the changed property;
                // a null name reaches them only if a caller passes null explicitly.
                handler.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter calls this, so most
        /// setters pass nothing; Yaw, Pitch and Roll pass explicit names to report the derived
        /// properties as well.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        [DoNotExpose]
        public GameFamily GameFamily
        {
            get { return _gameFamily; }
            // The private setter keeps the equality check and notification, while code outside the
            // class changes the value only through SetGameFamily.
            private set
            {
                if (_gameFamily == value) return;
                _gameFamily = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Internal entry point for the private setter; it raises PropertyChanged only when the
        /// family actually differs.
        /// </summary>
        internal void SetGameFamily(GameFamily gameFamily)
        {
            GameFamily = gameFamily;
        }

        [DoNotExpose]
        public bool IgnorePitLaneChangeForMotion
        {
            get { return _ignorePitLaneChangeForMotion; }
            set
            {
                if (_ignorePitLaneChangeForMotion == value) return;
                _ignorePitLaneChangeForMotion = value;
                RaisePropertyChanged();
            }
        }

        public bool Speed
        {
            get { return _speed; }
            set
            {
                if (_speed == value) return;
                _speed = value;
                RaisePropertyChanged();
            }
        }

        public bool RPM
        {
            get { return _rpm; }
            set
            {
                if (_rpm == value) return;
                _rpm = value;
                RaisePropertyChanged();
            }
        }

        public bool Brake
        {
            get { return _brake; }
            set
            {
                if (_brake == value) return;
                _brake = value;
                RaisePropertyChanged();
            }
        }

        public bool Throttle
        {
            get { return _throttle; }
            set
            {
                if (_throttle == value) return;
                _throttle = value;
                RaisePropertyChanged();
            }
        }

        public bool Gear
        {
            get { return _gear; }
            set
            {
                if (_gear == value) return;
                _gear = value;
                RaisePropertyChanged();
            }
        }

        public bool GearGrinding
        {
            get { return _gearGrinding; }
            set
            {
                if (_gearGrinding == value) return;
                _gearGrinding = value;
                RaisePropertyChanged();
            }
        }

        public bool ABSActive
        {
            get { return _absActive; }
            set
            {
                if (_absActive == value) return;
                _absActive = value;
                RaisePropertyChanged();
            }
        }

        public bool TCActive
        {
            get { return _tcActive; }
            set
            {
                if (_tcActive == value) return;
                _tcActive = value;
                RaisePropertyChanged();
            }
        }

        public bool SuspensionVelocity
        {
            get { return _suspensionVelocity; }
            set
            {
                if (_suspensionVelocity == value) return;
                _suspensionVelocity = value;
                RaisePropertyChanged();
            }
        }

        public bool SuspensionPosition
        {
            get { return _suspensionPosition; }
            set
            {
                if (_suspensionPosition == value) return;
                _suspensionPosition = value;
                RaisePropertyChanged();
            }
        }

        public bool DirectSuspensionFeedback
        {
            get { return _directSuspensionFeedback; }
            set
            {
                if (_directSuspensionFeedback == value) return;
                _directSuspensionFeedback = value;
                RaisePropertyChanged();
            }
        }

        public bool LandingEffect
        {
            get { return _landingEffect; }
            set
            {
                if (_landingEffect == value) return;
                _landingEffect = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public double SuspensionVelocityCalibrationRate
        {
            get { return _suspensionVelocityCalibrationRate; }
            set
            {
                // A NaN never compares equal to itself, so assigning NaN again passes this check
                // and raises the event each time.
                if (_suspensionVelocityCalibrationRate == value) return;
                _suspensionVelocityCalibrationRate = value;
                RaisePropertyChanged();
            }
        }

        public bool WheelsRumble
        {
            get { return _wheelsRumble; }
            set
            {
                if (_wheelsRumble == value) return;
                _wheelsRumble = value;
                RaisePropertyChanged();
            }
        }

        public bool WheelsOnKerbs
        {
            get { return _wheelsOnKerbs; }
            set
            {
                if (_wheelsOnKerbs == value) return;
                _wheelsOnKerbs = value;
                RaisePropertyChanged();
            }
        }

        public bool WheelsSlip
        {
            get { return _wheelsSlip; }
            set
            {
                if (_wheelsSlip == value) return;
                _wheelsSlip = value;
                RaisePropertyChanged();
            }
        }

        public bool WheelsRPS
        {
            get { return _wheelsRPS; }
            set
            {
                if (_wheelsRPS == value) return;
                _wheelsRPS = value;
                RaisePropertyChanged();
            }
        }

        public bool WheelsSpeed
        {
            get { return _wheelsSpeed; }
            set
            {
                if (_wheelsSpeed == value) return;
                _wheelsSpeed = value;
                RaisePropertyChanged();
            }
        }

        public bool WheelsSlipDirectMode
        {
            get { return _wheelsSlipDirectMode; }
            set
            {
                if (_wheelsSlipDirectMode == value) return;
                _wheelsSlipDirectMode = value;
                RaisePropertyChanged();
            }
        }

        public bool WheelsLockDirectMode
        {
            get { return _wheelsLockDirectMode; }
            set
            {
                if (_wheelsLockDirectMode == value) return;
                _wheelsLockDirectMode = value;
                RaisePropertyChanged();
            }
        }

        public bool WheelSlipUseSimpleBraking
        {
            get { return _wheelSlipUseSimpleBraking; }
            set
            {
                if (_wheelSlipUseSimpleBraking == value) return;
                _wheelSlipUseSimpleBraking = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public bool AllowWheelsSlipInMotion
        {
            get { return _allowWheelsSlipInMotion; }
            set
            {
                if (_allowWheelsSlipInMotion == value) return;
                _allowWheelsSlipInMotion = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        [Obsolete]
        public bool YawPitchRoll
        {
            // True when any one axis is on; for example, Yaw true with Pitch and Roll false reads
            // as true.
            get { return Yaw || Pitch || Roll; }
            set
            {
                // The check compares against the any-axis value, so setting true while only Yaw is
                // on returns here and leaves Pitch and Roll false. Setting false while any axis is
                // on continues and clears all three.
                if (YawPitchRoll == value) return;
                // Each of these three assignments raises its own events, including YawPitchRoll
                // and HasYawPitchOrRoll, so a listener can see the YawPitchRoll name several times
                // for one set before the final raise below.
                Yaw = value;
                Pitch = value;
                Roll = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public bool HasYawPitchOrRoll => Yaw || Pitch || Roll;

        public bool Coordinates
        {
            get { return _coordinates; }
            set
            {
                if (_coordinates == value) return;
                _coordinates = value;
                RaisePropertyChanged();
            }
        }

        public bool Yaw
        {
            get { return _yaw; }
            set
            {
                if (_yaw == value) return;
                _yaw = value;
                // The derived names are raised before the property's own name, so a listener
                // reacting to Yaw already finds the combined values current when read.
                RaisePropertyChanged(nameof(YawPitchRoll));
                RaisePropertyChanged(nameof(HasYawPitchOrRoll));
                RaisePropertyChanged();
            }
        }

        public bool Pitch
        {
            get { return _pitch; }
            set
            {
                if (_pitch == value) return;
                _pitch = value;
                RaisePropertyChanged(nameof(YawPitchRoll));
                RaisePropertyChanged(nameof(HasYawPitchOrRoll));
                RaisePropertyChanged();
            }
        }

        public bool Roll
        {
            get { return _roll; }
            set
            {
                if (_roll == value) return;
                _roll = value;
                RaisePropertyChanged(nameof(YawPitchRoll));
                RaisePropertyChanged(nameof(HasYawPitchOrRoll));
                RaisePropertyChanged();
            }
        }

        public bool Surge
        {
            get { return _surge; }
            set
            {
                if (_surge == value) return;
                _surge = value;
                RaisePropertyChanged();
            }
        }

        public bool Sway
        {
            get { return _sway; }
            set
            {
                if (_sway == value) return;
                _sway = value;
                RaisePropertyChanged();
            }
        }

        public bool Heave
        {
            get { return _heave; }
            set
            {
                if (_heave == value) return;
                _heave = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public double YawPitchRollCalibrationRate
        {
            get { return _yawPitchRollCalibrationRate; }
            set
            {
                if (_yawPitchRollCalibrationRate == value) return;
                _yawPitchRollCalibrationRate = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public bool AmmoShot
        {
            get { return _ammoShot; }
            set
            {
                if (_ammoShot == value) return;
                _ammoShot = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public GameFeatures GameFeatures
        {
            get { return _gameFeatures; }
            // As with GameFamily, outside code reaches this private setter only through
            // SetGameFeatures.
            private set
            {
                if (_gameFeatures == value) return;
                _gameFeatures = value;
                RaisePropertyChanged();
            }
        }

        internal void SetGameFeatures(GameFeatures features)
        {
            GameFeatures = features;
        }

        public bool GroundSpeed
        {
            get { return _groundSpeed; }
            set
            {
                if (_groundSpeed == value) return;
                _groundSpeed = value;
                RaisePropertyChanged();
            }
        }

        public bool LocalVelocity
        {
            get { return _localVelocity; }
            set
            {
                if (_localVelocity == value) return;
                _localVelocity = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public bool DirectTractionLoss
        {
            get { return _directTractionLoss; }
            set
            {
                if (_directTractionLoss == value) return;
                _directTractionLoss = value;
                RaisePropertyChanged();
            }
        }

        public bool SuspensionVelocityPartial
        {
            get
            {
                return _suspensionVelocityPartial;
            }
            // Only code in the same assembly can change this flag; other code can read it but not
            // set it.
            internal set
            {
                if (_suspensionVelocityPartial == value) return;
                _suspensionVelocityPartial = value;
                RaisePropertyChanged();
            }
        }

        public bool DirectSuspensionFeedbackMotors
        {
            get { return _directSuspensionFeedbackMotors; }
            set
            {
                if (_directSuspensionFeedbackMotors == value) return;
                _directSuspensionFeedbackMotors = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public bool HasTrackLength
        {
            get { return _hasTrackLength; }
            set
            {
                if (_hasTrackLength == value) return;
                _hasTrackLength = value;
                RaisePropertyChanged();
            }
        }

        [DoNotExpose]
        public bool HasTrackProgression
        {
            get { return _hasTrackProgression; }
            set
            {
                if (_hasTrackProgression == value) return;
                _hasTrackProgression = value;
                RaisePropertyChanged();
            }
        }

        public bool RollChangeVelocity
        {
            get { return _rollChangeVelocity; }
            set
            {
                if (_rollChangeVelocity == value) return;
                _rollChangeVelocity = value;
                RaisePropertyChanged();
            }
        }

        public bool PitchChangeVelocity
        {
            get { return _pitchChangeVelocity; }
            set
            {
                if (_pitchChangeVelocity == value) return;
                _pitchChangeVelocity = value;
                RaisePropertyChanged();
            }
        }

        public bool YawChangeVelocity
        {
            get { return _yawChangeVelocity; }
            set
            {
                if (_yawChangeVelocity == value) return;
                _yawChangeVelocity = value;
                RaisePropertyChanged();
            }
        }

        public bool RollChangeVelocityEstimated
        {
            get
            {
                return _rollChangeVelocityEstimated;
            }
            // The three Estimated flags share this internal setter, so only same-assembly code can
            // mark a rate of change as estimated.
            internal set
            {
                if (_rollChangeVelocityEstimated == value) return;
                _rollChangeVelocityEstimated = value;
                RaisePropertyChanged();
            }
        }

        public bool PitchChangeVelocityEstimated
        {
            get
            {
                return _pitchChangeVelocityEstimated;
            }
            internal set
            {
                if (_pitchChangeVelocityEstimated == value) return;
                _pitchChangeVelocityEstimated = value;
                RaisePropertyChanged();
            }
        }

        public bool YawChangeVelocityEstimated
        {
            get
            {
                return _yawChangeVelocityEstimated;
            }
            internal set
            {
                if (_yawChangeVelocityEstimated == value) return;
                _yawChangeVelocityEstimated = value;
                RaisePropertyChanged();
            }
        }

        public bool FlightGroundContactsCount
        {
            get { return _flightGroundContactsCount; }
            set
            {
                if (_flightGroundContactsCount == value) return;
                _flightGroundContactsCount = value;
                RaisePropertyChanged();
            }
        }

        public bool FlightIsOnGround
        {
            get { return _flightIsOnGround; }
            set
            {
                if (_flightIsOnGround == value) return;
                _flightIsOnGround = value;
                RaisePropertyChanged();
            }
        }

        public string MotionNotes
        {
            get { return _motionNotes; }
            set
            {
                // Ordinal comparison treats two nulls as equal but null and an empty string as
                // different, so changing null to "" raises the event.
                if (string.Equals(_motionNotes, value, StringComparison.Ordinal)) return;
                _motionNotes = value;
                RaisePropertyChanged();
            }
        }

        public WheelSlipProvider WheelSlipCalibrationProvider
        {
            get { return _wheelSlipCalibrationProvider; }
            set
            {
                // The static object.Equals handles null on either side. WheelSlipProvider does not
                // override Equals, so this compares references: assigning a new instance with the
                // same scales still raises the event, and changing SlipScale on the current
                // instance raises nothing here.
                if (Equals(_wheelSlipCalibrationProvider, value)) return;
                _wheelSlipCalibrationProvider = value;
                RaisePropertyChanged();
            }
        }

        public bool DetectLockFromWheelsSpeed
        {
            get { return _detectLockFromWheelsSpeed; }
            set
            {
                if (_detectLockFromWheelsSpeed == value) return;
                _detectLockFromWheelsSpeed = value;
                RaisePropertyChanged();
            }
        }

        public bool DetectLockFromWheelsRPSAndDummyRadius
        {
            get { return _detectLockFromWheelsRPSAndDummyRadius; }
            set
            {
                if (_detectLockFromWheelsRPSAndDummyRadius == value) return;
                _detectLockFromWheelsRPSAndDummyRadius = value;
                RaisePropertyChanged();
            }
        }

        public bool UseGimbleLockSanitizer
        {
            get { return _useGimbleLockSanitizer; }
            set
            {
                if (_useGimbleLockSanitizer == value) return;
                _useGimbleLockSanitizer = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// Plain holder for two optional scale values, where null means no value has been given. Its
    /// auto-properties raise no change events, so edits to an instance already held by
    /// FeedbackCapabilities are not reported to its listeners.
    /// </summary>
    public class WheelSlipProvider
    {
        public double? SlipScale { get; set; }

        public double? LockScaleLow { get; set; }
    }

    public class LocalVelocity
    {
        /// <summary>
        /// The three components are stored once here, and the properties have getters only, so an
        /// instance cannot change after it is built.
        /// </summary>
        public LocalVelocity(double forward, double lateral, double upward)
        {
            Forward = forward;
            Lateral = lateral;
            Upward = upward;
        }

        public double Forward { get; }
        public double Lateral { get; }
        public double Upward { get; }

        /// <summary>
        /// Forward becomes X, Lateral becomes Y and Upward becomes Z, and each double is narrowed
        /// to float for the System.Numerics vector.
        /// </summary>
        public Vector3 ToVector() => new Vector3((float)Forward, (float)Lateral, (float)Upward);

        /// <summary>
        /// Returns the Euclidean length of the float vector, widened back to double, in the same
        /// units as the components. For example, forward 3, lateral 4 and upward 0 give the square
        /// root of 9 + 16, which is 5.
        /// </summary>
        public double SpeedMPS() => ToVector().Length();
    }
}
