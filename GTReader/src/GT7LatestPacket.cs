/*
 * Describes one decoded telemetry packet as a byte-packed struct whose fields are read in
 * declaration order from the decrypted bytes. It ends with members such as detectedPacketVersion
 * that the reader sets after marshaling. Small getters split packed values, and HasPacketC reports
 * which packet variant the reader detected.
 */
using GameReaderCommon;
using static GameReaderCommon.GeometryUtilities;
using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace GTReader
{
    /// <summary>
    /// Sequential layout with Pack = 1 places each field directly after the previous one with no
    /// padding, so inserting, removing or reordering any field shifts the offset of every later
    /// field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GT7LatestPacket
    {
        public int Magic;

        public Vector3 Position;

        public Vector3 Velocity;

        public Vector3 Rotation;

        public float RelativeOrientationToNorth;

        public Vector3 AngularVelocity;

        public float BodyHeight;

        public float EngineRPM;

        /// <summary>
        /// Unused bytes that keep the fields after them at their offsets.
        /// </summary>
        [DoNotExpose]
        public float Filler1;

        public float FuelRemaining;
        public float FuelCapacity;
        public float SpeedMPS;
        public float TurboBoost;

        public float OilPressure;

        public float WaterTemperature;

        public float OilTemperature;

        /// <summary>
        /// SizeConst fixes this at exactly four floats, one per tyre, so after marshaling the array
        /// always has length 4; the same holds for the other four-element arrays below.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Tire_SurfaceTemperature;

        public int PacketId;

        public short LapCount;

        public short LapsInRace;

        public int BestLapTime;

        public int LastLapTime;

        public int TimeOfDayProgression;

        public short PreRaceStartPositionOrQualiPos;

        public short NumCarsAtPreRace;

        public short MinAlertRPM;

        public short MaxAlertRPM;

        public short CalculatedMaxSpeed;

        public GTFlags Flags;

        /// <summary>
        /// Packs two 4-bit values: the low nibble is the current gear and the high nibble the
        /// suggested gear. For example, 0x53 gives CurrentGear 3 and SuggestedGear 5.
        /// </summary>
        public byte GearData;
        //Helper for gear data
        public byte CurrentGear { get { return (byte)(GearData & 0xF); } }

        /// <summary>
        /// Shifting right by 4 keeps only the high nibble, so the result is always between 0 and
        /// 15.
        /// </summary>
        public byte SuggestedGear { get { return (byte)(GearData >> 4); } }
        public byte Throttle;

        public byte Brake;

        /// <summary>
        /// A single padding byte that keeps RoadPlane at its offset.
        /// </summary>
        [DoNotExpose]
        public byte Filler2;

        //Plane Equation { normal <x, y, z>, distance d } where plane equation is: Ax + By + Cz + D = 0
        public Vector3 RoadPlane;

        /// <summary>
        /// The D term of the plane equation above, paired with RoadPlane as the normal.
        /// </summary>
        public float RoadPlaneDistance;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Wheel_RevPerSecond;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Tire_TireRadius;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Tire_SusHeight;

        /// <summary>
        /// Eight unused floats, 32 bytes, that hold the position of ClutchPedal and everything
        /// after it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        [DoNotExpose]
        public float[] Filler3;
        public float ClutchPedal;

        // 0..1
        public float ClutchEngagement;

        public float RPMFromClutchToGearbox;

        public float TransmissionTopSpeed;

        //Transmission Ratios: GearRatios[CurrentGear] / GearRatios[WhatYouWant]
        //To get current RPM from gear ratios: ce->RPMFromClutchToGearbox * GearRatios[TopGear] / current transmission speed / pi * 30
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public float[] GearRatios;

        /// <summary>
        /// One float kept in place so CarCode lands at its offset.
        /// </summary>
        [DoNotExpose]
        public float Filler3OrGear;

        public int CarCode;

        public float wheelRotation;
        public float steeringAngularVelocity;
        public float sway;
        public float heave;
        public float surge;
        public byte throttleFiltered;
        public byte brakeFiltered;
        public byte UNKNOWNUINT81;
        public byte UNKNOWNUINT82;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] torqueVectors; //Torque vectoring applied to wheel (front diffe effects front wheels and back diffe effects back wheels)
        public float energyRecovery;
        public float UNKNOWNFLOAT11; //Capped number that drops and rises when turning off traction control
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public SurfaceTypeID[] surfaceType;

        public int currentLap;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] UNKNOWNFLOATS;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] carCategory;

        public Vector3 LocalVelocity { get; set; }
        public Vector3 Acceleration { get; set; }

        public TimeSpan GuessedLapTime { get; set; }

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Wheel_Speed;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Wheel_Slip;

        public EulerAngle LocalRotation { get; set; }
        /// <summary>
        /// Holds one character, set by GT7LatestReader.Convert from the version letter that
        /// decryption reports.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1)]
        public string detectedPacketVersion;

        /// <summary>
        /// Uses ordinal string equality, so the result is false when detectedPacketVersion is null
        /// or holds any other letter.
        /// </summary>
        public bool HasPacketC()
        {
            return detectedPacketVersion == "C";
        }
    }
}
