/*
 * Four-byte record carrying only a car index.
 */
using System.Runtime.InteropServices;

namespace NR2003Reader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverWithdrawl
    {
        public int carIdx;
    }
}
