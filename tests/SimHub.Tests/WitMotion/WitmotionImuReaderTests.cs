using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using SimHub.Tests.SimHubSystem;
using SimHub.WitMotion;
using Xunit;

namespace SimHub.Tests.WitMotion
{
    public class WitmotionImuReaderTests
    {
        /// <summary>
        /// ConnectAndInitialize opens a real serial port, which this machine has not, so the
        /// stand-in device is put where it would have put the port, with the reader's own handler.
        /// </summary>
        private static DevicePort Attach(WitmotionImuReader reader)
        {
            var device = new DevicePort();
            device.Open();
            // If the private field name does not match, GetField returns null and this line
            // throws.
            typeof(WitmotionImuReader).GetField("_serialPort", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(reader, device);
            var handler = typeof(WitmotionImuReader).GetMethod("SerialPort_DataReceived", BindingFlags.Instance | BindingFlags.NonPublic);
            device.DataReceived += (SHSerialDataReceivedEventHandler)Delegate.CreateDelegate(typeof(SHSerialDataReceivedEventHandler), reader, handler);
            return device;
        }

        /// <summary>
        /// A 0x59 frame: W, X, Y, Z as int16 little-endian over 32768, then the byte sum.
        /// </summary>
        private static byte[] QuaternionFrame(double yawDeg, double rollDeg)
        {
            // These are half-angles in radians, so 90 degrees gives pi/4.
            double hy = yawDeg * Math.PI / 360, hr = rollDeg * Math.PI / 360;
            // yaw about Z after roll about X
            double w = Math.Cos(hy) * Math.Cos(hr), x = Math.Cos(hy) * Math.Sin(hr), y = Math.Sin(hy) * Math.Sin(hr), z = Math.Sin(hy) * Math.Cos(hr);
            var frame = new byte[11];
            frame[0] = 0x55;
            frame[1] = 0x59;
            int i = 2;
            foreach (var v in new[] { w, x, y, z })
            {
                // Scaling by 32767 keeps w = 1.0 inside short range, since 32768 would wrap to
                // -32768.
                short s = (short)Math.Round(v * 32767);
                frame[i++] = (byte)s;
                frame[i++] = (byte)(s >> 8);
            }
            // The checksum is the low byte of the sum of bytes 0 to 9.
            frame[10] = (byte)frame.Take(10).Sum(b => b);
            return frame;
        }

        [Fact]
        public void QuaternionFramesBecomeAnglesFromTheCapturedZero()
        {
            var reader = new WitmotionImuReader("IMU");
            var device = Attach(reader);
            device.Send(QuaternionFrame(90, 0));
            // The zero is taken at yaw 90, so the 120-degree frame reads as 30.
            reader.CaptureZeroOrientation();

            device.Send(QuaternionFrame(120, 15));

            Assert.Equal(30, reader.RelativeYaw, 1);
            Assert.Equal(15, reader.RelativeRoll, 1);
            Assert.Equal(0, reader.RelativePitch, 1);
            reader.Dispose();
        }

        [Fact]
        public void SplitFramesAreJoinedAndBadChecksumsSkipped()
        {
            var reader = new WitmotionImuReader("IMU");
            var device = Attach(reader);
            // With an identity zero, relative angles equal absolute ones.
            reader.SetZeroQuaternion(System.Numerics.Quaternion.Identity);

            var bad = QuaternionFrame(-60, 0);
            bad[10]++;
            var good = QuaternionFrame(45, 0);
            device.Send(bad.Concat(good.Take(4)).ToArray());
            // Yaw is still 0 because the bad frame was dropped and four bytes alone do not
            // complete the good one.
            Assert.Equal(0, reader.RelativeYaw);
            // The remaining seven bytes complete the held frame.
            device.Send(good.Skip(4).ToArray());

            Assert.Equal(45, reader.RelativeYaw, 1);
            reader.Dispose();
        }
    }
}
