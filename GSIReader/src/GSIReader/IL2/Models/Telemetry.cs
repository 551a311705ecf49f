using System.Collections.Generic;

namespace GSIReader.IL2.Models
{
    /// <summary>
    /// One telemetry packet after its message id: the packet size, the simulation tick, the
    /// indicators and then the events, each list preceded by its count.
    /// </summary>
    public class Telemetry
    {
        public ushort size { get; set; }
        public uint tick { get; set; }
        public byte numOfIndicators { get; set; }
        public List<SIndicator> indicators { get; set; } = new List<SIndicator>();
        public byte numOfEvents { get; set; }
        public List<SEvent> events { get; set; } = new List<SEvent>();
    }
}
