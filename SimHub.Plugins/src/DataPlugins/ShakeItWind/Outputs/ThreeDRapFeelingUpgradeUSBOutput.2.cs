/*
 * HID output for a device with two fans and four motors, writing eight-byte reports only when the
 * scaled values change.
 */
using LanleLio;
using HidSharp;
using ProSwitchPanelSDK;
using System;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class ThreeDRapFeelingUpgradeUSBOutput : GenericUSBHIDOutput
    {
        /// <summary>
        /// Caches of the last written values; -1 lies outside the scaled range for inputs of
        /// 0..100, so the first such call writes.
        /// </summary>
        private int[] oldValues = new[] { -1, -1 };
        private int[] oldMotorValues = new[] { -1, -1, -1, -1 };

        public ThreeDRapFeelingUpgradeUSBOutput(string serialNumber) : base(serialNumber) { }

        protected override int GetProductId() => 0x1010;
        protected override int GetVendorID() => 0xcc1;

        protected override void SendValues(HidStream _device, double fanbspeed, double fanbspeed2)
        {
            // Converts percent to 0..255 with truncation: 50 gives 127.5, stored as 127.
            var currentValues = new[] { (int)((fanbspeed / 100) * 255), (int)((fanbspeed2 / 100) * 255) };
            if (!currentValues.SequenceEqual(oldValues))
            {
                // A leading zero byte precedes command byte 0x02, used for fans, and the fan
                // values occupy the last two bytes.
                _device.Write(new byte[] { 0x00, 0x02, 0x00, 0x00, 0x00, 0x00, (byte)currentValues[0], (byte)currentValues[1] });
                oldValues = currentValues;
            }
        }

        public void SendMotors(double motor1, double motor2, double motor3, double motor4)
        {
            // Routed through the base Send, which supplies the HID stream.
            Send(_device =>
            {
                SendMotorsInternal(_device, motor1, motor2, motor3, motor4);
            });
        }
        private void SendMotorsInternal(HidStream _device, double motor1, double motor2, double motor3, double motor4)
        {
            var currentValues = new[] { (int)((motor1 / 100) * 255), (int)((motor2 / 100) * 255), (int)((motor3 / 100) * 255), (int)((motor4 / 100) * 255) };
            if (!currentValues.SequenceEqual(oldMotorValues))
            {
                // Motor reports use command byte 0x01, with the four motor values in bytes two to
                // five.
                _device.Write(new byte[] { 0x00, 0x01, (byte)currentValues[0], (byte)currentValues[1], (byte)currentValues[2], (byte)currentValues[3], 0x00, 0x00 });
                oldMotorValues = currentValues;
            }
        }
    }
}
