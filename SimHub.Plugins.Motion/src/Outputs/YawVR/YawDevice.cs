/*
 * Describes one discovered Yaw device; only its address is publicly settable, and the other values
 * are set within this assembly.
 */
using System.Net;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    public class YawDevice
    {
        public IPAddress IPAddress { get; set; }

        public DeviceType DeviceType { get; internal set; }
        public string Name { get; internal set; }
        public bool InGame { get; internal set; }
    }
}
