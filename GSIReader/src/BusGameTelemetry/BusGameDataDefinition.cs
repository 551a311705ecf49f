/*
 * Declares the binary layout of the bus game's shared-memory telemetry. It covers value structs
 * for vectors, angles and colours; byte-backed enums for game, drive, gear, engine and light
 * states; and packed structs for shifts, line and tourist drives, stops, doors, ramps, seating and
 * the engine. Pack = 1 removes padding between fields, so field order and types must match the
 * game's data byte for byte. Where Size is given, the marshalled struct is that many bytes long
 * even when its fields use fewer, which leaves reserved space after them. Fixed arrays always
 * marshal their full SizeConst, and a count field says how many entries hold data.
 */
using System;
using System.Runtime.InteropServices;
using GameReaderCommon;

namespace BusGameTelemetry
{
    public struct Vector2
    {
        public double x, y;
    }

    public struct Vector3
    {
        public double x, y, z;
    }

    public struct Quaternion
    {
        public double x, y, z, w;
    }

    public struct EulerAngles
    {
        public double roll, pitch, yaw;
    }

    public struct Color
    {
        public Byte r, g, b, a;
    }

    /// <summary>
    /// Enums here are byte-backed, so each takes one byte in the packed layout. Their numeric
    /// values are whatever the game writes, so reordering members changes what a byte means.
    /// </summary>
    public enum GameState : byte
    {
        Office,
        Drive
    }

    /// <summary>
    /// Day, Shift and Weather fill only the start of the 1024 bytes; the rest is reserved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1024)]
    public struct ShiftData
    {
        public uint Day;
        public Shift Shift;
        public Weather Weather;
    }

    public enum Shift : byte
    {
        Early,
        Mid,
        Late
    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 2097152)]
    public struct LineDrive
    {
        public float TimeStampS;
        public Line Line;
        public short PreviousStop;
        public short NextStop;
        public float TimeToNextStopS;
        public double DistanceToNextStopCM;
        public float ParkingScore;
        public Mood Mood;
        /// <summary>
        /// Only the first IncidentHistoryCount entries of IncidentHistory, and the first PerkCount
        /// entries of ActivePerks, carry data. The bus manager trims both arrays to these counts
        /// after each read.
        /// </summary>
        public sbyte IncidentHistoryCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public Incident[] IncidentHistory;
        public byte PerkCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public Perk[] ActivePerks;

    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Mood
    {
        public short MoodValue;
        public short MaxMoodValue;
        public sbyte MoodLevel;
        public sbyte MaxMoodLevel;

    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 262144)]
    public struct TouristDrive
    {
        public float TimeStampS;
        public TouristLine Line;
        public sbyte HandledStopsIndicesCount;
        /// <summary>
        /// Both index arrays always marshal 16 shorts; the sbyte count before each says how many
        /// are used.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public short[] HandledStopsIndices;
        public sbyte UnhandledStopsIndicesCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public short[] UnhandledStopsIndices;
        public short CurrentMood;
        public sbyte HandledSightsCount;
        public sbyte IncidentHistoryCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public Incident[] IncidentHistory;

    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65536)]
    public struct TouristLine
    {
        public byte bDiscoveryDrive;
        public byte Difficulty;
        public ushort StopCount;
        /// <summary>
        /// Stops always holds 16 marshalled entries; StopCount says how many of them describe real
        /// stops.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public LineStop[] Stops;
    }
    
    
    
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LineStop
    {
        /// <summary>
        /// Name is a fixed 250-byte buffer and is marked DoNotExpose.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 250)][DoNotExpose] public byte[] Name;
        public Vector3 Position;
        public sbyte Platform;
        public sbyte Boarding;
        public sbyte Alighting;
    }
    
    public enum DriveState : byte
    {
        /// <summary>
        /// OutOfDrive is value 0; the bus manager reports the vehicle on track for every other
        /// state.
        /// </summary>
        OutOfDrive,
        LineDrive,
        TouristDrive,
        OtherDrive
    }

    
    /// <summary>
    /// Door, Ramp and Engine each occupy 258 bytes; the listed fields sit at the start and the
    /// remainder is reserved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 258)]
    public struct Door
    {
        public byte IsOpen;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 258)]
    public struct Ramp
    {
        public Int32 AssignedDoor;
        public Single RampExtension;
        public byte IsRampMoving;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Seating
    {
        public byte SumStanding;
        public byte SumSitting;
        public byte FreeStanding;
        public byte FreeSitting;
    }
    
    public enum GroundType : byte
    {
        Street,
        OffRoad,
        Sidewalk
    }
    
    
    public enum Gear : byte
    {
        Neutral,
        Drive,
        Reverse
    }

    
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 258)]
    public struct Engine
    {
        public EngineType EngineType;
        public float RPM;
        public float MaxRPM;
        public sbyte Gear;
        public IgnitionState Ignition;
        public byte IsOn;

    }
    
    public enum EngineType : byte
    {
        None,
        Diesel,
        Electric,
        Cng,
        Hydrogen,
        Any
    }
    
    public enum IgnitionState : byte
    {
        /// <summary>
        /// Off is 0, which the bus manager treats as ignition off; every other state counts as on.
        /// </summary>
        Off,
        PowerOn,
        AllOn,
        EngineStarter
    }
    
    public enum IndicatorState : byte
    {
        Off,
        Left,
        Right
    }
    
    public enum MainLightState : byte
    {
        Off,
        Parking,
        Spot
    }
    
    public enum WheelModeState : byte
    {
        WheelsLocked,
        ShiftMode,
        CrabMode
    }
    
    public enum BusStopBrakeState : byte
    {
        Open,
        Triggered,
        Closed
    }
}
