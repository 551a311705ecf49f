// Stands in for MSI.Afterburner.HardwareMonitor and its entries (the readings that MSI Afterburner, a host program,
// publishes). Plain stand-in: the host program is not here, so Connect fails and there are no entries.
using System;

namespace MSI.Afterburner
{
    public class HardwareMonitorEntry
    {
        public string SrcName { get; set; }
        public string SrcUnits { get; set; }
        public uint GPU { get; set; }
        public float Data { get; set; }
    }

    public class HardwareMonitorGpuEntry
    {
        public uint Index { get; set; }
    }

    public class HardwareMonitor
    {
        public HardwareMonitorEntry[] Entries { get; private set; } = new HardwareMonitorEntry[0];
        public HardwareMonitorGpuEntry[] GpuEntries { get; private set; } = new HardwareMonitorGpuEntry[0];

        /// <summary>Fails: MSI Afterburner's shared memory is not read by this stand-in.</summary>
        public void Connect()
        {
            throw new InvalidOperationException("MSI Afterburner is not available");
        }

        public void Disconnect()
        {
        }

        public void ReloadAll()
        {
        }

        public void ReloadEntry(uint gpu, string srcName)
        {
        }

        public void ReloadGpuEntry(uint gpu)
        {
        }

        public HardwareMonitorEntry GetEntry(uint gpu, string srcName)
        {
            return Array.Find(Entries, e => e.GPU == gpu && e.SrcName == srcName);
        }
    }
}
