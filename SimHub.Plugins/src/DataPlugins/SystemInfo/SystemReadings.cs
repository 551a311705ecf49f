// Written for the SimHub system info provider: the machine's CPU and memory load and SimHub's own CPU use
// that SystemInfoPlugin publishes; no file declared them.
using System;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.DataPlugins.SystemInfo
{
    /// <summary>
    /// Samples the system CPU times; each call measures the load since the previous one (CPUUsage reads it).
    /// </summary>
    public static class GetCPUUsage
    {
        private static ulong lastIdle, lastKernel, lastUser;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemTimes(out ulong idleTime, out ulong kernelTime, out ulong userTime);

        public static void CallCPU()
        {
            if (!GetSystemTimes(out var idle, out var kernel, out var user))
            {
                return;
            }
            // Kernel time includes the idle time.
            var total = (kernel - lastKernel) + (user - lastUser);
            if (lastKernel != 0 && total > 0)
            {
                CPUUsage.Load = (1 - (double)(idle - lastIdle) / total) * 100;
            }
            lastIdle = idle;
            lastKernel = kernel;
            lastUser = user;
        }
    }

    public static class CPUUsage
    {
        internal static double Load;

        /// <summary>The system CPU load in percent between the last two samples of GetCPUUsage.CallCPU.</summary>
        public static double GetCpuUsage()
        {
            return Load;
        }
    }

    /// <summary>
    /// SimHub's own CPU use: the share of all processors this process used since the previous call, in percent.
    /// </summary>
    public static class GetCPUInfo
    {
        private static TimeSpan lastProcessorTime;
        private static DateTime lastCall;

        public static double GetInfoMinute()
        {
            var now = DateTime.UtcNow;
            var processorTime = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
            var result = lastCall == default(DateTime) ? 0
                : (processorTime - lastProcessorTime).TotalMilliseconds / (now - lastCall).TotalMilliseconds / Environment.ProcessorCount * 100;
            lastProcessorTime = processorTime;
            lastCall = now;
            return result;
        }
    }

    public static class MemoryUsage
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        /// <summary>The share of physical memory in use, in percent; throws when the system gives none.</summary>
        public static double GetMemoryUsage()
        {
            var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
            if (!GlobalMemoryStatusEx(ref status))
            {
                throw new InvalidOperationException("Memory status unavailable");
            }
            return (double)(status.ullTotalPhys - status.ullAvailPhys) / status.ullTotalPhys * 100;
        }
    }
}
