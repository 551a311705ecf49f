using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// Powers of two so several roles combine in the flags field; test with a bitwise AND.
    /// </summary>
    public enum eDriverFlags
    {
        kDriverIsPaceCar = 1,
        kDriverIsAI = 1 << 1,
        kDriverIsBoss = 1 << 2,
        kDriverIsAdmin = 1 << 3,
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1 )]
    public struct DriverEntry
    {
        /// <summary>
        /// Holds eDriverFlags bits; stored as int to keep a fixed width of four bytes.
        /// </summary>
        public int flags;
        public int carIdx;                                  // index of car in session
        public int carMake;                                 // 0 = ChevyGen4, 1 = FordGen4, 2 = DodgeGen4, 3 = ToyotaGen4, 4 = PontiacGen4, 5 = USAGen4
        /// <summary>
        /// Four characters including the terminator, so only three digits come through.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string carNum;                               // The car number (no more than 4 characters)
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string carFile;                              // car .pxx file
    }
}
