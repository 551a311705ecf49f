/*
 * Native layouts for car live data, entry lists, stage info, stage live data and a start-light
 * countdown. Pack = 1 keeps the marshaller from inserting padding between members. Structs nest as
 * the data does: car live data embeds three lap records, two penalty lists and a vector, and the
 * entry-list and stage-info records hold fixed arrays of per-car and per-vehicle records. Every
 * array is ByValArray, so it is copied inline rather than followed as a pointer. Byte arrays stay
 * raw bytes that the caller has to turn into text or values.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    /// <summary>
    /// With Pack = 1 the fields add up to 4301 bytes: 128 for the two ids, 12 for three ints, 120
    /// for three 40-byte laps, then floats, byte flags and two 1920-byte penalty lists. Reordering
    /// or resizing any field shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryCarLiveUpdateData
    {
        /// <summary>
        /// When read through Marshal.PtrToStructure this array is allocated at exactly 64 bytes; a
        /// struct made with new or default has it null until then.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] UserId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] CarId;
        public int CarNumber;
        public int Position;
        public int CompletedLaps;
        public FRennsportAPIMemoryLapData CurrentLap;
        public FRennsportAPIMemoryLapData BestLap;
        public FRennsportAPIMemoryLapData LastLap;
        public float LapProgress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] FrontTireType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] RearTireType;
        public float TotalTime;
        public float Gap;
        public float Interval;
        public float Speed;
        public float EngineRPM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] InPitStatus;
        /// <summary>
        /// Kept as byte rather than bool so each flag takes exactly one byte in the packed layout;
        /// the raw value is passed through unchanged.
        /// </summary>
        public byte bDisqualified;
        public byte bDidNotFinish;
        public byte bDidNotStart;
        /// <summary>
        /// Fifteen entries of 128 bytes each (two 64-byte buffers) make each penalty list 1920
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public FRennsportAPIMemoryPenaltyData[] PendingPenalties;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public FRennsportAPIMemoryPenaltyData[] ServedPenalties;
        public float SumTimePenaltiesAdded;
        public float SteeringInput;
        public float ThrottleInput;
        public float BrakeInput;
        public float ClutchInput;
        public int Gear;
        public FVector BarycentricCoordinates;
        public byte bIsConnected;
        public byte bFinished;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] CurrentFlag;
        public float MaxEngineRPM;
        public float OnWheelRPMLightsPct;
        public float OptimalShiftRPM;
        public byte bPitLimiter;
        public byte bAbsActive;
        public byte bTcActive;
        public byte bEspActive;
        public int CarLeft;
        public int CarRight;
    }

    /// <summary>
    /// Each entry is 4 + 3 × 64 + 4 + 4 + 64 = 268 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryEntryListCarData
    {
        public int CarNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] UserId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] FirstName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] LastName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ShortName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Nationality;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Team;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryEntryListUpdateData
    {
        /// <summary>
        /// 24 × 268 = 6432 bytes; after marshalling the array always holds 24 records, with no
        /// count field beside it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public FRennsportAPIMemoryEntryListCarData[] Cars;
    }

    /// <summary>
    /// A 64-byte buffer plus four floats gives 80 bytes per record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryGameplayStageInfoBalanceOfPerformanceData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] VehicleToBalance;
        public float AdditionalBalast;
        public float EnginePowerPct;
        public float DragPct;
        public float DownforcePct;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryGameplayStageInfoUpdateData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] ContestName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] GameplayStageName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Track;
        /// <summary>
        /// 24 records of 80 bytes follow 256 bytes of name buffers, for 2176 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public FRennsportAPIMemoryGameplayStageInfoBalanceOfPerformanceData[] BalanceOfPerformanceData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryGameplayStageLiveUpdateData
    {
        public float TimeLeft;
        public int LapsLeft;
        public int CurrentlyObservedCar;
        /// <summary>
        /// Together with the three 4-byte fields before it this gives 108 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public float[] BestSectors;
    }

    /// <summary>
    /// Lap record of 4 + 9 × 4 = 40 bytes, embedded three times in each car's live data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryLapData
    {
        public float Time;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public float[] Sectors;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryPenaltyData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PenaltyReason;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PenaltyName;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryStartSequenceUpdateData
    {
        public int StartLightCountdown;
    }

    /// <summary>
    /// Three packed floats, 12 bytes, stored inline in the car live data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FVector
    {
        public float X;
        public float Y;
        public float Z;
    }
}
