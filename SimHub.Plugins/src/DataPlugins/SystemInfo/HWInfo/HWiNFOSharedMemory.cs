// Written for the HWiNFO provider: the reader of the sensors that HWiNFO (a host program) shares. Plain
// stand-in: the host program's shared memory is not read here, so it always reports not connected.
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.SystemInfo.HWInfo
{
    public class HWiNFOSharedMemory
    {
        public HWiNFO GetData()
        {
            return new HWiNFO();
        }
    }

    /// <summary>
    /// One read of HWiNFO's sensors: per sensor group, its readings by sensor type.
    /// </summary>
    public class HWiNFO
    {
        public bool Connected { get; set; }
        public List<SensorGroup> SensorsByGroup { get; } = new List<SensorGroup>();
    }

    public class SensorGroup
    {
        public string SensorGroupName { get; set; }
        public Dictionary<SensorType, List<SensorReading>> SensorsByType { get; } = new Dictionary<SensorType, List<SensorReading>>();
    }

    public class SensorReading
    {
        public string Label { get; set; }
        public string Unit { get; set; }
        public double Value { get; set; }
    }
}
