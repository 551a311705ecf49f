using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// Pack = 1 lays the fields out with no padding, in the order declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StandingsPosition
    {
        public int carIdx;
    }

    /// <summary>
    /// The running order: the first numPositions entries of positions, leader first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Standings
    {
        public int numPositions;
        /// <summary>
        /// Always marshalled as kMaxCars entries inline, however many are in use.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Constants.kMaxCars)]
        public StandingsPosition[] positions;

        /// <summary>
        /// Negative counts give an empty list, a null array gives an empty list, and counts above
        /// the array length stop at its end.
        /// </summary>
        public List<StandingsPosition> position => (positions ?? new StandingsPosition[0]).Take(Math.Max(0, numPositions)).ToList();
    }
}
