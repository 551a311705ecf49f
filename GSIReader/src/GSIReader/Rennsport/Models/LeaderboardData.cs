/*
 * Packed native layouts for a leaderboard block made of 48 per-driver records followed by a driver
 * count. Each struct carries an explicit Size equal to the sum of its packed fields.
 * LeaderboardConstants repeats those sizes and array lengths as plain numbers.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 40)]
    public struct FLeaderboardLapData
    {
        public float Time;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public float[] Sectors;
    }

    /// <summary>
    /// 48 × 1233 = 59184 bytes of driver records plus the 4-byte NumDrivers gives 59188.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 59188)]
    public struct FLeaderboardLiveUpdateData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public FLeaderboardPerDriverData[] Drivers;
        public int NumDrivers;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 128)]
    public struct FLeaderboardPenaltyData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PenaltyReason;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PenaltyName;
    }

    /// <summary>
    /// Fields sum to 1233: 128 for ids, 12 for ints, 120 for laps, 20 for floats, 64, 3 flag bytes,
    /// 768 for two 3-entry penalty lists, 4, 1, 16, 8, 64, 1 and 24 for three doubles. StructLayout
    /// Size is only a minimum, so a field added without raising it and DRIVER_DATA_SIZE makes the
    /// two disagree.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1233)]
    public struct FLeaderboardPerDriverData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] UserId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] CarId;
        public int CarNumber;
        public int Position;
        public int CompletedLaps;
        public FLeaderboardLapData CurrentLap;
        public FLeaderboardLapData BestLap;
        public FLeaderboardLapData LastLap;
        public float LapProgress;
        public float TotalTime;
        public float Gap;
        public float Interval;
        public float Speed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] InPitStatus;
        public byte bDisqualified;
        public byte bDidNotFinish;
        public byte bDidNotStart;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public FLeaderboardPenaltyData[] PendingPenalties;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public FLeaderboardPenaltyData[] ServedPenalties;
        public float SumTimePenaltiesAdded;
        public byte bFinished;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] CurrentFlag;
        public int CarLeft;
        public int CarRight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] CarModel;
        public byte bValidLap;
        /// <summary>
        /// Three doubles, 24 bytes, unlike the float FVector used in the car live data.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] BarycentricCoord;
    }

    /// <summary>
    /// These values repeat the SizeConst and Size numbers used above; MAX_PENALTIES is 15, while
    /// each list in these structs holds PENALTIES_PER_LIST entries.
    /// </summary>
    public static class LeaderboardConstants
    {
        public const int MAX_CARS = 48;
        public const int MAX_PENALTIES = 15;
        public const int PENALTIES_PER_LIST = 3;
        public const int MAX_SECTORS = 9;
        public const int DRIVER_DATA_SIZE = 1233;
        public const int LIVE_UPDATE_DATA_SIZE = 59188;
    }
}
