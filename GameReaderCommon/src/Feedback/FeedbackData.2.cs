/*
 * Holds one telemetry snapshot: per-wheel arrays of four values, plus scalar motion, input and
 * orientation values. Each per-wheel array is indexed front-left 0, front-right 1, rear-left 2 and
 * rear-right 3. The named wheel properties are views that read and write those same array slots,
 * so the array form and the named form never disagree. Nothing here computes a value: assigned
 * values are stored and returned unchanged. Most backing arrays carry DoNotExpose, while the
 * flattened views carry LogToInflux.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GameReaderCommon.Feedback
{
    /// <summary>
    /// Every array is created at construction with a fixed length. The indexed views therefore work
    /// without null checks, as long as no caller assigns a null or shorter array through a setter;
    /// that would make a view throw.
    /// </summary>
    public class FeedbackData
    {
        /// <summary>
        /// Starts at 150 until a caller assigns another value. Nothing in this class reads it.
        /// </summary>
        public double DefaultMaxSpeed { get; set; } = 150;

        /// <summary>
        /// Backs the four WheelRPS views. Assigning a new array through the setter redirects those
        /// views to it, so the old array no longer reflects them.
        /// </summary>
        [DoNotExpose]
            public double[] WheelRPS { get; set; } = new double[4];
        [DoNotExpose]
        public double[] WheelSlip { get; set; } = new double[4];
        [DoNotExpose]
        public double[] WheelSpeed { get; set; } = new double[4];

        [LogToInflux]
        public double FrontLeftSuspensionVelocity
        {
            get { return SuspensionVelocity[0]; }
            set { SuspensionVelocity[0] = value; }
        }
        [LogToInflux]
        public double FrontRightSuspensionVelocity
        {
            get { return SuspensionVelocity[1]; }
            set { SuspensionVelocity[1] = value; }
        }
        [LogToInflux]
        public double RearLeftSuspensionVelocity
        {
            get { return SuspensionVelocity[2]; }
            set { SuspensionVelocity[2] = value; }
        }
        [LogToInflux]
        public double RearRightSuspensionVelocity
        {
            get { return SuspensionVelocity[3]; }
            set { SuspensionVelocity[3] = value; }
        }

        [LogToInflux]
        public double FrontLeftSuspensionPosition
        {
            get { return SuspensionPosition[0]; }
            set { SuspensionPosition[0] = value; }
        }
        [LogToInflux]
        public double FrontRightSuspensionPosition
        {
            get { return SuspensionPosition[1]; }
            set { SuspensionPosition[1] = value; }
        }
        [LogToInflux]
        public double RearLeftSuspensionPosition
        {
            get { return SuspensionPosition[2]; }
            set { SuspensionPosition[2] = value; }
        }
        [LogToInflux]
        public double RearRightSuspensionPosition
        {
            get { return SuspensionPosition[3]; }
            set { SuspensionPosition[3] = value; }
        }

        /// <summary>
        /// The Max and Min views read nullable slots with GetValueOrDefault, so an unset limit
        /// reports 0 instead of throwing. Through these views an unset limit looks the same as a
        /// stored 0; only the raw arrays keep the null.
        /// </summary>
        [LogToInflux]
        public double FrontLeftSuspensionPositionMax
        {
            get { return SuspensionPositionMax[0].GetValueOrDefault(); }
            set { SuspensionPositionMax[0] = value; }
        }
        [LogToInflux]
        public double FrontRightSuspensionPositionMax
        {
            get { return SuspensionPositionMax[1].GetValueOrDefault(); }
            set { SuspensionPositionMax[1] = value; }
        }
        [LogToInflux]
        public double RearLeftSuspensionPositionMax
        {
            get { return SuspensionPositionMax[2].GetValueOrDefault(); }
            set { SuspensionPositionMax[2] = value; }
        }
        [LogToInflux]
        public double RearRightSuspensionPositionMax
        {
            get { return SuspensionPositionMax[3].GetValueOrDefault(); }
            set { SuspensionPositionMax[3] = value; }
        }
        [LogToInflux]
        public double FrontLeftSuspensionPositionMin
        {
            get { return SuspensionPositionMin[0].GetValueOrDefault(); }
            set { SuspensionPositionMin[0] = value; }
        }
        [LogToInflux]
        public double FrontRightSuspensionPositionMin
        {
            get { return SuspensionPositionMin[1].GetValueOrDefault(); }
            set { SuspensionPositionMin[1] = value; }
        }
        [LogToInflux]
        public double RearLeftSuspensionPositionMin
        {
            get { return SuspensionPositionMin[2].GetValueOrDefault(); }
            set { SuspensionPositionMin[2] = value; }
        }
        [LogToInflux]
        public double RearRightSuspensionPositionMin
        {
            get { return SuspensionPositionMin[3].GetValueOrDefault(); }
            set { SuspensionPositionMin[3] = value; }
        }

        [LogToInflux]
        public double FrontLeftWheelSlip
        {
            get { return WheelSlip[0]; }
            set { WheelSlip[0] = value; }
        }
        [LogToInflux]
        public double FrontRightWheelSlip
        {
            get { return WheelSlip[1]; }
            set { WheelSlip[1] = value; }
        }
        [LogToInflux]
        public double RearLeftWheelSlip
        {
            get { return WheelSlip[2]; }
            set { WheelSlip[2] = value; }
        }
        [LogToInflux]
        public double RearRightWheelSlip
        {
            get { return WheelSlip[3]; }
            set { WheelSlip[3] = value; }
        }
        [LogToInflux]
        public double FrontLeftWheelRPS
        {
            get { return WheelRPS[0]; }
            set { WheelRPS[0] = value; }
        }
        [LogToInflux]
        public double FrontRightWheelRPS
        {
            get { return WheelRPS[1]; }
            set { WheelRPS[1] = value; }
        }
        [LogToInflux]
        public double RearLeftWheelRPS
        {
            get { return WheelRPS[2]; }
            set { WheelRPS[2] = value; }
        }
        [LogToInflux]
        public double RearRightWheelRPS
        {
            get { return WheelRPS[3]; }
            set { WheelRPS[3] = value; }
        }
        [LogToInflux]
        public double FrontLeftWheelSpeed
        {
            get { return WheelSpeed[0]; }
            set { WheelSpeed[0] = value; }
        }
        [LogToInflux]
        public double FrontRightWheelSpeed
        {
            get { return WheelSpeed[1]; }
            set { WheelSpeed[1] = value; }
        }
        [LogToInflux]
        public double RearLeftWheelSpeed
        {
            get { return WheelSpeed[2]; }
            set { WheelSpeed[2] = value; }
        }
        [LogToInflux]
        public double RearRightWheelSpeed
        {
            get { return WheelSpeed[3]; }
            set { WheelSpeed[3] = value; }
        }

        [LogToInflux]
        public double FrontLeftWheelRumble
        {
            get { return WheelRumble[0]; }
            set { WheelRumble[0] = value; }
        }
        [LogToInflux]
        public double FrontRightWheelRumble
        {
            get { return WheelRumble[1]; }
            set { WheelRumble[1] = value; }
        }
        [LogToInflux]
        public double RearLeftWheelRumble
        {
            get { return WheelRumble[2]; }
            set { WheelRumble[2] = value; }
        }
        [LogToInflux]
        public double RearRightWheelRumble
        {
            get { return WheelRumble[3]; }
            set { WheelRumble[3] = value; }
        }


        /// <summary>
        /// Backing arrays for the suspension velocity and position views above, in the same wheel
        /// order.
        /// </summary>
        [DoNotExpose]
        public double[] SuspensionVelocity { get; set; } = new double[4];
        [DoNotExpose]
        public double[] SuspensionPosition { get; set; } = new double[4];
        /// <summary>
        /// Coordinates has three slots, but the views map them out of order: X uses element 0, Z
        /// element 1 and Y element 2. Code that writes the array directly must follow that layout;
        /// for example {10, 20, 30} reads as X 10, Y 30, Z 20.
        /// </summary>
        [LogToInflux]
        public double CoordinatesX
        {
            get { return Coordinates[0]; }
            set { Coordinates[0] = value; }
        }
        [LogToInflux]
        public double CoordinatesY
        {
            get { return Coordinates[2]; }
            set { Coordinates[2] = value; }
        }
        [LogToInflux]
        public double CoordinatesZ
        {
            get { return Coordinates[1]; }
            set { Coordinates[1] = value; }
        }
        /// <summary>
        /// Not derived from CoordinatesZ here; it holds whatever was last assigned.
        /// </summary>
        [LogToInflux]
        public double CoordinatesZChangePerSecond { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double Brake { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double Speed { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double RPMPercent { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public int Gear { get; set; }

        [LogToInflux]
        [DoNotExpose]
        public double OrientationRoll { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double OrientationPitch { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double OrientationYaw { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double AngularVelocityX { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double AngularVelocityY { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double AngularVelocityZ { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double VelocityX { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double VelocityY { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double VelocityZ { get; set; }
        [LogToInflux]
        [DoNotExpose]
        public double OrientationYawChangePerSecond { get; set; }
        /// <summary>
        /// Nullable, so null can mark a sample that has no ground speed, which differs from a speed
        /// of 0. Speed above is a separate, non-nullable value.
        /// </summary>
        [LogToInflux]
        public Double? GroundSpeed { get; set; }


        /// <summary>
        /// These two arrays have no named per-wheel views. Like WheelRumble, they carry no
        /// DoNotExpose tag, unlike the other per-wheel arrays.
        /// </summary>
        public double[] directionchanges { get; set; } = new double[4];
        public double[] overallamplitude { get; set; } = new double[4];
        /// <summary>
        /// Backs the four WheelRumble views declared above, in the same wheel order.
        /// </summary>
        public double[] WheelRumble { get; set; } = new double[4];
        [LogToInflux]
        [DoNotExpose]
        public double GearGrinding { get; set; }
        /// <summary>
        /// All four flags start false.
        /// </summary>
        [DoNotExpose]
        public bool[] WheelInGrassOrGravel { get; set; } = new bool[4];
        [DoNotExpose]
        public double[] Coordinates { get; set; } = new double[3];
        [DoNotExpose]
        public bool AmmoShot { get; set; }
        /// <summary>
        /// Four slots with no named views, so it is read and written only as an array.
        /// </summary>
        [DoNotExpose]
        public double[] DirectSuspensionFeedback { get; set; } = new double[4];
        public float VerticalAcceleration { get; set; }
        public float LongitudinalAcceleration { get; set; }
        public float LateralAcceleration { get; set; }
        /// <summary>
        /// Min and Max slots start as null and stay null until assigned. The named views report
        /// null as 0.
        /// </summary>
        [DoNotExpose]
        public Double?[] SuspensionPositionMin { get; set; } = new Double?[4];
        [DoNotExpose]
        public Double?[] SuspensionPositionMax { get; set; } = new Double?[4];

        /// <summary>
        /// Stored as int rather than bool. This class places no range on these values.
        /// </summary>
        public int TCActive { get; set; }
        public int ABSActive { get; set; }

        public double SlipAngle { get; set; }


        /// <summary>
        /// The internal setters let only code in this assembly assign these, while any caller can
        /// read them.
        /// </summary>
        public double LandingFrontForce { get; internal set; }
        public double LandingRearForce { get; internal set; }
    }


    /// <summary>
    /// Marker attribute with no arguments or state, so only its presence on a property carries
    /// meaning. With no AttributeUsage of its own, it takes the default: any target, once per
    /// element, inherited.
    /// </summary>
    public class LogToInfluxAttribute:Attribute
    {
        public LogToInfluxAttribute()
        {

        }
    }
}
