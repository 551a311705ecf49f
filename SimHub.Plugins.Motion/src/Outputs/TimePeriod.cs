/*
 * Imports the Windows multimedia timer calls that request and release a minimum system timer
 * resolution, given in milliseconds.
 */
using System;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Motion.Outputs
{
    internal class TimePeriod
    {
        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", SetLastError = true)]
        public static extern UInt32 TimeBeginPeriod(UInt32 uMilliseconds);

        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod", SetLastError = true)]
        public static extern UInt32 TimeEndPeriod(UInt32 uMilliseconds);
    }
}
