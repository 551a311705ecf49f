// Services/_SCNEngineIO.cs
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Outputs.SCN
{
    /// <summary>
    /// Each array has 16 slots, so any axis index used with them must be in the range 0 to 15.
    /// </summary>
    internal class SCNState
    {
        internal int[] AxisInfos;
        internal int[] Centers;
        internal int[] CalibrationDone;
        internal double[] LastPositions;
        internal double[] SafetyRangePercent;

        /// <summary>
        /// New arrays start zeroed, so every CalibrationDone entry reads 0 and every center and
        /// last position is 0 until set.
        /// </summary>
        public SCNState()
        {
            AxisInfos = new int[16];
            Centers = new int[16];
            CalibrationDone = new int[16];
            LastPositions = new double[16];
            SafetyRangePercent = new double[16];
        }
    }
}
