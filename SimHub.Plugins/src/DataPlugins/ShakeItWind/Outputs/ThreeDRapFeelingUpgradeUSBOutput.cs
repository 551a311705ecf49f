/*
 * USB HID output with two fan channels and four motor channels. Each percentage is scaled to
 * 0..255 and sent in an 8-byte report. Fan reports carry 0x02 in byte 1, with speeds in bytes 6
 * and 7. Motor reports carry 0x01 in byte 1, with motors in bytes 2 to 5. Each report type keeps
 * its own last-sent values and skips the write when nothing changed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using HidSharp;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class ThreeDRapFeelingUpgradeUSBOutput : GenericUSBHIDOutput
    {
        /// <summary>
        /// Starting at -1, which no 0..100 input gives, forces the first write of each report type.
        /// </summary>
        private int[] oldValues = { -1, -1 };
        private int[] oldMotorValues = { -1, -1, -1, -1 };

        public ThreeDRapFeelingUpgradeUSBOutput(string? serialNumber) : base(serialNumber)
        {
        }

        protected override int GetProductId() => 0x1010;

        protected override int GetVendorID() => 0xCC1;

        protected override void SendValues(HidStream _device, double fanbspeed, double fanbspeed2)
        {
            // Truncation applies, so 50 gives (int)127.5, which is 127, and 100 gives 255.
            var values = new[]
            {
                (int)(fanbspeed / 100d * 255),
                (int)(fanbspeed2 / 100d * 255)
            };

            if (values.SequenceEqual(oldValues)) return;

            var buffer = new byte[8];
            buffer[0] = 0x00;
            buffer[1] = 0x02;
            buffer[2] = 0x00;
            buffer[3] = 0x00;
            buffer[4] = 0x00;
            buffer[5] = 0x00;
            buffer[6] = (byte)values[0];
            buffer[7] = (byte)values[1];
            _device.Write(buffer);

            oldValues = values;
        }

        public void SendMotors(double motor1, double motor2, double motor3, double motor4)
        {
            // Motor writes go through the base Send as an action on the open HID stream, like the
            // fan path.
            Send(new Action<HidStream>(_device => SendMotorsInternal(_device, motor1, motor2, motor3, motor4)));
        }

        private void SendMotorsInternal(HidStream _device, double motor1, double motor2, double motor3, double motor4)
        {
            var values = new[]
            {
                (int)(motor1 / 100d * 255),
                (int)(motor2 / 100d * 255),
                (int)(motor3 / 100d * 255),
                (int)(motor4 / 100d * 255)
            };

            if (values.SequenceEqual(oldMotorValues)) return;

            var buffer = new byte[8];
            buffer[0] = 0x00;
            buffer[1] = 0x01;
            buffer[2] = (byte)values[0];
            buffer[3] = (byte)values[1];
            buffer[4] = (byte)values[2];
            buffer[5] = (byte)values[3];
            buffer[6] = 0x00;
            buffer[7] = 0x00;
            _device.Write(buffer);

            oldMotorValues = values;
        }
    }
}
