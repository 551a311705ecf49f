/*
 * P/Invoke bindings to the winmm multimedia timer functions for starting and stopping a periodic
 * callback.
 */
using System.Runtime.InteropServices;

namespace HighPrecisionTimer
{
    /// <summary>
    /// The native side keeps only a function pointer, so the caller must keep this delegate
    /// referenced while the timer runs.
    /// </summary>
    delegate void MultimediaTimerCallback(uint id, uint msg, ref uint userCtx, uint rsv1, uint rsv2);

    static class NativeMethods
    {
        [DllImport("winmm.dll", EntryPoint = "timeSetEvent", SetLastError = true)]
        internal static extern uint TimeSetEvent(uint msDelay, uint msResolution, MultimediaTimerCallback callback, ref uint userCtx, uint eventType);

        [DllImport("winmm.dll", EntryPoint = "timeKillEvent", SetLastError = true)]
        internal static extern void TimeKillEvent(uint uTimerId);
    }
}
