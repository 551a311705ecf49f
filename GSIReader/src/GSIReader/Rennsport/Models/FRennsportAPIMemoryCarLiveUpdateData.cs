/*
 * Lays out one car's live state as a packed sequential record in declared order: ids, position and
 * three lap records, tyre and pit buffers, penalty lists, driver inputs, flags and RPM limits.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    /// <summary>
    /// Pack = 1 removes padding, so each field begins right where the previous one ends, including
    /// after the single-byte fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryCarLiveUpdateData
    {
        public int CarNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] UserId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] CarId;
        public int Position;
        public int CompletedLaps;
        /// <summary>
        /// Each lap record is 40 bytes, one float plus nine sector floats, so these three take 120
        /// bytes in a row.
        /// </summary>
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
        /// These are single bytes rather than bools; with no padding, the penalty arrays start
        /// straight after the third one.
        /// </summary>
        public byte bDisqualified;
        public byte bDidNotFinish;
        public byte bDidNotStart;
        /// <summary>
        /// Each list holds exactly 15 penalty records of 128 bytes, which is 1920 bytes per list
        /// when marshalled.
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
}
