/*
 * Binds the two-fan device manager to RaceSolutionUSBOutput, which both enumerates serials and
 * creates per-device outputs.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class RaceSolutionsFanOutputs : DualFansOutputBase
    {
        protected override List<string> GetDevicesSN()
        {
            // A throwaway instance with no serial is used only to list the serials of attached
            // devices.
            return new RaceSolutionUSBOutput(null).GetDevices();
        }

        protected override void Allocate(DualFanDeviceOutputBase device)
        {
            device.Output = device.Output ?? new RaceSolutionUSBOutput(device.SerialNumber);
        }

        public override bool? IsConnected()
        {
            return null;
        }
    }
}
