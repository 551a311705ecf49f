/*
 * Holds one snapshot of vehicle telemetry. Per-wheel values live in four-element arrays indexed by
 * the wheel constants, and named per-wheel properties read and write single elements of those
 * arrays, so both views show the same data. Properties carry LogToInflux or DoNotExpose markers
 * for code that inspects them by attribute. Values with internal or private setters can be written
 * only inside this assembly, some through Set methods. Flight timing becomes a duration on read,
 * and ToSpeed turns velocity components into a magnitude.
 */
using Newtonsoft.Json;
using System;

namespace GameReaderCommon.Feedback
{
    public class FeedbackData
    {
        /// <summary>
        /// Defaults to 150; nothing in this class reads it.
        /// </summary>
        public double DefaultMaxSpeed { get; set; } = 150;

        /// <summary>
        /// Index order shared by every four-element array here and by the named properties below;
        /// for example, RearLeftWheelSlip is WheelSlip[2].
        /// </summary>
        public const int FRONT_LEFT_WHEEL = 0;
        public const int FRONT_RIGHT_WHEEL = 1;
        public const int REAR_LEFT_WHEEL = 2;
        public const int REAR_RIGHT_WHEEL = 3;


        /// <summary>
        /// These arrays have public setters, and the named properties index whichever array is
        /// assigned when they are read. A replacement array therefore needs at least four elements,
        /// or those properties throw IndexOutOfRangeException.
        /// </summary>
        [DoNotExpose]
        public double[] WheelRPS { get; set; } = new double[4];
        [DoNotExpose]
        public double[] WheelSlip { get; set; } = new double[4];
        [DoNotExpose]
        public double[] WheelLock { get; set; } = new double[4];

        [DoNotExpose]
        public double[] WheelSpeed { get; set; } = new double[4];

        [DoNotExpose]
        public double[] SuspensionVelocity { get; set; } = new double[4];

        public double[] SuspensionVelocityMs { get; set; } = new double[4];

        public double[] SuspensionLandingImpactVelocityMs { get; set; } = new double[4];

        [DoNotExpose]
        public double[] SuspensionPosition { get; set; } = new double[4];
        /// <summary>
        /// Elements start null, and each wheel's bound stays null until something writes it.
        /// </summary>
        [DoNotExpose]
        public double?[] SuspensionPositionMin { get; set; } = new double?[4];
        [DoNotExpose]
        public double?[] SuspensionPositionMax { get; set; } = new double?[4];

        /// <summary>
        /// These two arrays have no named per-wheel accessors and no attributes, so they are
        /// reached only as whole arrays.
        /// </summary>
        public double[] directionchanges { get; set; } = new double[4];
        public double[] overallamplitude { get; set; } = new double[4];

        public double[] WheelRumble { get; set; } = new double[4];
        public bool[] WheelsOnKerbs { get; set; } = new bool[4];

        [DoNotExpose]
        public bool[] WheelInGrassOrGravel { get; set; } = new bool[4];


        /// <summary>
        /// Three elements, read through CoordinatesX, CoordinatesY and CoordinatesZ below, which do
        /// not map in X, Y, Z order.
        /// </summary>
        [DoNotExpose]
        public double[] Coordinates { get; set; } = new double[3];

        /// <summary>
        /// The explicit zeros give the same contents as new double[4].
        /// </summary>
        public double[] DirectSuspensionFeedback { get; set; } = new double[]{ 0, 0, 0, 0 };

        public double[] DirectSuspensionFeedbackMotors { get; set; } = new double[] { 0, 0, 0, 0 };

        /// <summary>
        /// Getter only: the array reference can't be replaced, but any caller can write its four
        /// elements.
        /// </summary>
        public double[] SuspensionValelocityStandardDeviation { get; } = new double[4];
        public double[] SuspensionValelocityStandardAverage { get; } = new double[4];

        public LocalVelocity LocalVelocity { get; set; } = new LocalVelocity(0, 0, 0);

        /// <summary>
        /// Each wrapper has no storage of its own. Writing FrontLeftSuspensionVelocity sets
        /// SuspensionVelocity[0], and the change is visible at once through the array.
        /// </summary>
        [LogToInflux]
        public double FrontLeftSuspensionVelocity
        {
            get => SuspensionVelocity[0];
            set => SuspensionVelocity[0] = value;
        }

        [LogToInflux]
        public double FrontRightSuspensionVelocity
        {
            get => SuspensionVelocity[1];
            set => SuspensionVelocity[1] = value;
        }

        [LogToInflux]
        public double RearLeftSuspensionVelocity
        {
            get => SuspensionVelocity[2];
            set => SuspensionVelocity[2] = value;
        }

        [LogToInflux]
        public double RearRightSuspensionVelocity
        {
            get => SuspensionVelocity[3];
            set => SuspensionVelocity[3] = value;
        }

        [LogToInflux]
        public double FrontLeftSuspensionVelocityMs
        {
            get => SuspensionVelocityMs[0];
            set => SuspensionVelocityMs[0] = value;
        }

        [LogToInflux]
        public double FrontRightSuspensionVelocityMs
        {
            get => SuspensionVelocityMs[1];
            set => SuspensionVelocityMs[1] = value;
        }

        [LogToInflux]
        public double RearLeftSuspensionVelocityMs
        {
            get => SuspensionVelocityMs[2];
            set => SuspensionVelocityMs[2] = value;
        }

        /// <summary>
        /// Declared among the Ms wrappers but independent of them; it defaults to 1, and no code in
        /// this class applies it.
        /// </summary>
        public double SuspensionVelocityMsMotionRatio { get; set; } = 1;

        [LogToInflux]
        public double RearRightSuspensionVelocityMs
        {
            get => SuspensionVelocityMs[3];
            set => SuspensionVelocityMs[3] = value;
        }

        [LogToInflux]
        public double FrontLeftSuspensionPosition
        {
            get => SuspensionPosition[0];
            set => SuspensionPosition[0] = value;
        }

        [LogToInflux]
        public double FrontRightSuspensionPosition
        {
            get => SuspensionPosition[1];
            set => SuspensionPosition[1] = value;
        }

        [LogToInflux]
        public double RearLeftSuspensionPosition
        {
            get => SuspensionPosition[2];
            set => SuspensionPosition[2] = value;
        }

        [LogToInflux]
        public double RearRightSuspensionPosition
        {
            get => SuspensionPosition[3];
            set => SuspensionPosition[3] = value;
        }

        [LogToInflux]
        public double FrontLeftWheelSlip
        {
            get => WheelSlip[0];
            set => WheelSlip[0] = value;
        }

        [LogToInflux]
        public double FrontRightWheelSlip
        {
            get => WheelSlip[1];
            set => WheelSlip[1] = value;
        }

        [LogToInflux]
        public double RearLeftWheelSlip
        {
            get => WheelSlip[2];
            set => WheelSlip[2] = value;
        }

        [LogToInflux]
        public double RearRightWheelSlip
        {
            get => WheelSlip[3];
            set => WheelSlip[3] = value;
        }

        [LogToInflux]
        public double FrontLeftWheelRPS
        {
            get => WheelRPS[0];
            set => WheelRPS[0] = value;
        }

        [LogToInflux]
        public double FrontRightWheelRPS
        {
            get => WheelRPS[1];
            set => WheelRPS[1] = value;
        }

        [LogToInflux]
        public double RearLeftWheelRPS
        {
            get => WheelRPS[2];
            set => WheelRPS[2] = value;
        }

        [LogToInflux]
        public double RearRightWheelRPS
        {
            get => WheelRPS[3];
            set => WheelRPS[3] = value;
        }

        [LogToInflux]
        public double FrontLeftWheelSpeed
        {
            get => WheelSpeed[0];
            set => WheelSpeed[0] = value;
        }

        [LogToInflux]
        public double FrontRightWheelSpeed
        {
            get => WheelSpeed[1];
            set => WheelSpeed[1] = value;
        }

        [LogToInflux]
        public double RearLeftWheelSpeed
        {
            get => WheelSpeed[2];
            set => WheelSpeed[2] = value;
        }

        [LogToInflux]
        public double RearRightWheelSpeed
        {
            get => WheelSpeed[3];
            set => WheelSpeed[3] = value;
        }

        [LogToInflux]
        public double FrontLeftWheelRumble
        {
            get => WheelRumble[0];
            set => WheelRumble[0] = value;
        }

        [LogToInflux]
        public double FrontRightWheelRumble
        {
            get => WheelRumble[1];
            set => WheelRumble[1] = value;
        }

        [LogToInflux]
        public double RearLeftWheelRumble
        {
            get => WheelRumble[2];
            set => WheelRumble[2] = value;
        }

        [LogToInflux]
        public double RearRightWheelRumble
        {
            get => WheelRumble[3];
            set => WheelRumble[3] = value;
        }

        [LogToInflux]
        public double CoordinatesX
        {
            get => Coordinates[0];
            set => Coordinates[0] = value;
        }

        /// <summary>
        /// CoordinatesY is element 2 and CoordinatesZ is element 1, so code filling Coordinates
        /// directly must put Y last.
        /// </summary>
        [LogToInflux]
        public double CoordinatesY
        {
            get => Coordinates[2];
            set => Coordinates[2] = value;
        }

        [LogToInflux]
        public double CoordinatesZ
        {
            get => Coordinates[1];
            set => Coordinates[1] = value;
        }

        [LogToInflux]
        public double CoordinatesZChangePerSecond { get; set;  }

        [LogToInflux]
        [DoNotExpose]
        public double Brake { get; set; }

        [LogToInflux]
        [DoNotExpose]
        public double Clutch { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double Speed { get; set; }

        [LogToInflux]
        [DoNotExpose]
        public double RPMPercent { get; set; }

        [LogToInflux]
        [DoNotExpose]
        public int Gear { get; set; }

        /// <summary>
        /// Defaults to true, so a fresh instance reports being on track before any reader sets it.
        /// </summary>
        public bool OnTrack { get; set; } = true;

        [LogToInflux]
        [DoNotExpose]
        public double OrientationRoll { get; internal set; }

        [LogToInflux]
        [DoNotExpose]
        public double OrientationPitch { get; internal set; }

        [LogToInflux]
        [DoNotExpose]
        public double OrientationYaw { get; internal set; }

        [LogToInflux]
        [DoNotExpose]
        public double OrientationYawChangePerSecond { get; set; }

        /// <summary>
        /// Null means no ground speed is available. The manager sets it (SetGroundSpeed) after
        /// GD_FeedbackData, over whatever a reader that GameReaderCommon lets in put there.
        /// </summary>
        [LogToInflux]
        public double? GroundSpeed { get; internal set; }
        internal void SetGroundSpeed(double? value) => GroundSpeed = value;

        [LogToInflux]
        [DoNotExpose]
        public double GearGrinding { get; set; }

        [DoNotExpose]
        public bool AmmoShot { get; set; }
        public double? DirectTractionLoss { get; set; }
        public float VerticalAcceleration { get; set; }
        public float LongitudinalAcceleration { get; set; }
        public float LateralAcceleration { get; set; }

        /// <summary>
        /// Readable by anyone but written only inside the assembly, either by direct assignment or
        /// through SetTCActive, which does the same thing.
        /// </summary>
        public int TCActive { get; internal set; }
        internal void SetTCActive(int value) => TCActive = value;

        public int ABSActive { get; internal set; }
        internal void SetABSActive(int value) => ABSActive = value;
        public bool LimiterActive { get; set; }

        /// <summary>
        /// Both landing forces start at 0 and can only be changed from inside the assembly.
        /// </summary>
        public double LandingFrontForce { get; internal set; } = 0;
        public double LandingRearForce { get; internal set; } = 0;

        public double Throttle { get;  internal set; }

        public double WorldAccelerationZ { get; set; }

        /// <summary>
        /// Only assembly code writes the smoothed value; this class does not derive it from
        /// WorldAccelerationZ.
        /// </summary>
        public double WorldAccelerationZSmoothed { get; internal set; }

        /// <summary>
        /// An int rather than a bool; this class attaches no meaning to its values.
        /// </summary>
        public int IsFlying { get; internal set; }
        public DateTime? LastFlightStartedAt { get; internal set; }
        public DateTime? LastFlightEndedAt { get; internal set; }

        /// <summary>
        /// Seconds from LastFlightStartedAt to LastFlightEndedAt, computed on each read rather than
        /// stored.
        /// </summary>
        public double LastFlightDuration 
        { 
            get 
            {
                // The -1 result separates no recorded flight from a flight of zero length.
                if (LastFlightStartedAt is null)
                {
                    return -1;
                }
                // With no end time the flight counts as ongoing and is measured up to the current
                // UTC time. LastFlightStartedAt must therefore be UTC. For example, a start 2.5 s
                // ago reads as about 2.5.
                DateTime end = LastFlightEndedAt ?? DateTime.UtcNow;

                // The start was checked for null above, so the subtraction always has a value
                // here.
                return (end - LastFlightStartedAt).Value.TotalSeconds;
               
            } 
        }

        public bool SpeedLimiterActive { get; set; }
        /// <summary>
        /// The setter is private, so assembly code writes this through SetRollChangeVelocity and
        /// outside callers can only read it; the pitch and yaw pairs below follow the same pattern.
        /// </summary>
        public double? RollChangeVelocity { get; private set; }
        internal void SetRollChangeVelocity(double? value) => RollChangeVelocity = value;

        public double? PitchChangeVelocity { get; private set; }
        internal void SetPitchChangeVelocity(double? value) => PitchChangeVelocity = value;

        public double? YawChangeVelocity { get; private set; }

        internal void SetYawChangeVelocity(double? value) => YawChangeVelocity = value;

        /// <summary>
        /// The sanitized values are stored apart from the raw ones, and this class derives neither
        /// from the other.
        /// </summary>
        public double? RollChangeVelocitySanitized { get; private set; }
        internal void SetRollChangeVelocitySanitized(double? value) => RollChangeVelocitySanitized = value;

        public double? PitchChangeVelocitySanitized { get; private set; }
        internal void SetPitchChangeVelocitySanitized(double? value) => PitchChangeVelocitySanitized = value;

        public double? YawChangeVelocitySanitized { get; private set; }
        internal void SetYawChangeVelocitySanitized(double? value) => YawChangeVelocitySanitized = value;

        public int FlightGroundContactsCount { get; set; }

        public bool FlightIsOnGround { get; set; }

        public double VelocityDistance { get; set; }

        /// <summary>
        /// Euclidean magnitude in the input's units; for example, (3, 4, 0) gives 5.
        /// </summary>
        public static double ToSpeed(double vx, double vy, double vz)
            => Math.Sqrt(vx * vx + vy * vy + vz * vz);

        /// <summary>
        /// Uses only the first three elements and ignores any extra. A shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static double ToSpeed(float[] velocity) => ToSpeed(velocity[0], velocity[1], velocity[2]);       
    }    

    /// <summary>
    /// Has no members and no AttributeUsage, so it is a bare marker usable on any target. Its
    /// meaning comes only from code that looks for it.
    /// </summary>
    public class LogToInfluxAttribute : Attribute
    {
    }


}
