using System;
using System.Runtime.InteropServices;
using GameReaderCommon;
using System.Numerics;

namespace GTReader
{
    // SimulatorFlags
    [Flags]
    public enum GTFlags : short
    {
        None = 0,
        CarOnTrack = 1,
        Paused = 2,
        LoadingOrProcessing = 4,
        InGear = 8,
        HasTurbo = 16,
        RevLimiterBlinkAlertActive = 32,
        HandBrakeActive = 64,
        LightsActive = 128,
        HighBeamActive = 256,
        LowBeamActive = 512,
        ASMActive = 1024,
        TCSActive = 2048      // Is Flashing?
    }

    // GT7PacketType
    public enum GT7PollVersion
    {
        VersionA = 0x41, // GT7 'A' Packet version
        VersionB = 0x42, // GT7 'B' Packet version
        VersionC = 0x43, // GT7 'C' Packet version
        VersionTilde = 0x7e // Custom experimental version, mixed with D encryption scheme
    }

    /// <summary>
    /// Available games to read data from
    /// </summary>
    public enum GTVersion
    {
        GT7,
        GTSport
    }

    /// <summary>
    /// Pack = 1 inserts no alignment padding, so each field's byte offset comes only from
    /// declaration order. Reordering, adding or removing fields shifts everything after them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GTPacket
    {
        public int Magic;  // (Packet Id for GT7, Magic to verify in GTSport packets are valid)
        public System.Numerics.Vector3 Position;

        /// <summary>
        /// Properties add no bytes to the layout; only declared fields do.
        /// </summary>
        public System.Numerics.Vector3 LocalVelocity
        {
            get { return localVelocity; }
            set { localVelocity = value; }
        }
        public System.Numerics.Vector3 Velocity;

        public System.Numerics.Vector3 Acceleration
        {
            get { return acceleration; }
            set { acceleration = value; }
        }
        public System.Numerics.Vector3 Rotation;
        public float RelativeOrientationToNorth;
        public System.Numerics.Vector3 AngularVelocity;
        public float BodyHeight;       // Gets higher as speed increases due to suspension (in meters)
        public float EngineRPM;
        [DoNotExpose]
        public float Filler1;
        public float FuelRemaining;
        public float FuelCapacity;

        /// <summary>
        /// Speed (M/s) of the car, aka, how fast you are driving.
        /// </summary>
        public float SpeedMPS;

        public float TurboBoost; //subtract by 1 to get PSI value
        public float OilPressure;
        public float WaterTemperature;
        public float OilTemperature;

        /// <summary>
        /// ByValArray needs exactly SizeConst elements when marshalling; these four-element arrays
        /// hold one entry per wheel.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Tire_SurfaceTemperature;

        public int PacketId;

        public short LapCount;
        public short LapsInRace;
        public int BestLapTime;
        public int LastLapTime;
        public TimeSpan GuessedLapTime
        {
            get { return guessedLapTime; }
            set { guessedLapTime = value; }
        }

        public int TimeOfDayProgression;

        public short PreRaceStartPositionOrQualiPos;
        public short NumCarsAtPreRace;

        public short MinAlertRPM;
        public short MaxAlertRPM;

        public short CalculatedMaxSpeed;

        /// <summary>
        /// The enum is short-backed, so this field takes exactly two bytes, and several flag bits
        /// may be set at once.
        /// </summary>
        public GTFlags Flags;

        public byte GearData;
        /// <summary>
        /// The low four bits hold the current gear and the high four the suggested one; 0x53 gives
        /// current 3 and suggested 5.
        /// </summary>
        public byte CurrentGear { get { return (byte)(GearData & 0b1111); } }
        public byte SuggestedGear { get { return (byte)(GearData >> 4); } }

        public byte Throttle;

        /// <summary>
        /// Brake input actual (0-255) - Only sent on packet type 'B' and above
        /// </summary>
        public byte Brake;

        [DoNotExpose]
        public byte Filler2; // Padding byte

        public System.Numerics.Vector3 RoadPlane;

        /// <summary>
        /// Plane distance from world origin to the track surface (Which is a plane) - Center of all 4 tires, assuming the car is not floating
        /// </summary>
        public float RoadPlaneDistance;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Wheel_RevPerSecond;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Tire_TireRadius;

        /// <summary>
        /// How high the suspension is for that tire. 0 = rock bottom, higher = elevated on the fender's position (meters)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Tire_SusHeight;

        /// <summary>
        /// Appears to be mostly 8bytes, with last being an integer, it is 0xFFFFFFFF during PreRaceStartPositionOrQualiPos
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8), DoNotExpose]
        public float[] Filler3;

        public float ClutchPedal;
        public float ClutchEngagement;
        public float RPMFromClutchToGearbox;
        public float TransmissionTopSpeed; // "GearRatio.R * SpeedOfCrankAt10000RPM"?

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public float[] GearRatios;

        [DoNotExpose]
        public float Filler3OrGear; // It should be the 8th gear, but it gets filled with garbage most of the time. A valid value doesn't appear to exist.

        /// <summary>
        /// International car code.
        /// 
        /// Format is LLLPPPPV:
        /// - L - letter number in corresponding category, then decimal point separator.
        /// - P - car code in corresponding category.
        /// - V - car version (3 is A-Spec, for B-Spec cars it is most likely one more that A-Spec equivalent).
        /// </summary>
        public int CarCode;

        /// <summary>
        /// These backing fields sit between CarCode and Wheel_Speed, so moving them changes the
        /// layout.
        /// </summary>
        private System.Numerics.Vector3 localVelocity;
        private System.Numerics.Vector3 acceleration;
        private TimeSpan guessedLapTime;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Wheel_Speed;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Wheel_Slip;

        /// <summary>
        /// Euler Angles representing driver's local rotation.
        ///  Pitch is nose up/down
        ///  Yaw is turning L/R
        /// </summary>
        private GeometryUtilities.EulerAngle localRotation;
        public GeometryUtilities.EulerAngle LocalRotation
        {
            get { return localRotation; }
            set { localRotation = value; }
        }

    }

    /// <summary>
    /// Each value is the byte of an ASCII letter, and case matters: 'S' is sand while 's' is snow.
    /// </summary>
    public enum SurfaceTypeID : byte
    {
        CurbKerb = (byte)'C',
        Dirt = (byte)'D',
        Grass = (byte)'G',
        Sand = (byte)'S',
        Snow = (byte)'s',
        Tarmac = (byte)'T'
    }
}
