/*
 * Binds the two-fan device manager to ThreeDRapFeelingUpgradeUSBOutput, which both enumerates
 * serials and creates the output for each device serial.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class ThreeDRapFeelingUpgradeUSBOutputs : DualFansOutputBase
    {
        protected override List<string> GetDevicesSN()
        {
            // An instance with a null serial is created only to list the serials of attached
            // devices.
            return new ThreeDRapFeelingUpgradeUSBOutput(null).GetDevices();
        }

        protected override void Allocate(DualFanDeviceOutputBase device)
        {
            device.Output = device.Output ?? new ThreeDRapFeelingUpgradeUSBOutput(device.SerialNumber);
        }

        public override bool? IsConnected()
        {
            return null;
        }
    }
}
