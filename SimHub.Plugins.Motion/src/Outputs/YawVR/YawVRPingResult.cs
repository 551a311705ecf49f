/*
 * Event data for DeviceFound, carrying the parsed device and whether the scan reported it as new.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    public class YawVRPingResult : EventArgs
    {
        public YawVRPingResult(YawDevice yawDevice, bool isNewDevice)
        {
            YawDevice = yawDevice;
            IsNewDevice = isNewDevice;
        }

        public YawDevice YawDevice { get; }
        public bool IsNewDevice { get; }
    }
}
