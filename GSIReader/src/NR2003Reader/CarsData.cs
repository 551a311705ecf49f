/*
 * Per-car update record in which each optional struct follows a one-byte flag; with Pack = 1 it is
 * 199 bytes.
 */
using System.Runtime.InteropServices;

namespace NR2003Reader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarsData
    {
        /// <summary>
        /// I1 keeps each flag one byte, not a four-byte BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool DriverEntryFilled;
        public DriverEntry DriverEntry;
        [MarshalAs(UnmanagedType.I1)]
        public bool OpponentCarDataFilled;
        public OpponentCarData OpponentCarData;
        [MarshalAs(UnmanagedType.I1)]
        public bool DriverWithdrawl;
        public LapCrossing LastLapCrossing;
        public int CurrentLap;
        public double LastLapTime;
        public double BestLapTime;
    }
}
