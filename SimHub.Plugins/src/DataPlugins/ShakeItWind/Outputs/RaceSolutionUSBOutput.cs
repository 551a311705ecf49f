/*
 * Encodes two fan speeds into a 5-byte HID report for one USB fan controller, and skips writes
 * when the values have not changed.
 */
using System.Linq;
using HidSharp;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class RaceSolutionUSBOutput:GenericUSBHIDOutput
    {
        public RaceSolutionUSBOutput(string serialNumber) : base(serialNumber)
        {
        }

        /// <summary>
        /// The starting values of -1 can never equal a computed pair, so the first call always
        /// writes.
        /// </summary>
        int[] oldValues = new []{ -1, -1 };
      
        protected override int GetProductId()
        {
            return 22352;
        }

        protected override int GetVendorID()
        {
            return 1155;
        }

        protected override void SendValues(HidStream _device, double fanbspeed, double fanbspeed2)
        {
            // Maps 0–100 to 0–1000. For example, 42.5 becomes 425.
            var values = new[] {(int)(fanbspeed / 100f * 1000), (int)(fanbspeed2 / 100f * 1000)};
            if (values.SequenceEqual(oldValues)) return;
            var data = new byte[] { 0, 0, 0, 0, 0 };
            data[0] = 1;
            // Each value is written low byte first: 425 (0x01A9) is written as 0xA9 then 0x01.
            data[1] = (byte)(values[0] & 0xff);
            data[2] = (byte)((values[0] >> 8) & 0xff);
            data[3] = (byte)(values[1] & 0xff);
            data[4] = (byte)((values[1] >> 8) & 0xff);

            _device.Write(  data);
            // Recorded only after Write returns; if Write throws, the old values stay and the same
            // values are retried.
            oldValues = values;
        }

     
    }
}
