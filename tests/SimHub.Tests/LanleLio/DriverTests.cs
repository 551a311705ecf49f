/*
 * Drives the LED and haptic drivers against fake HID devices. Open calls a driver's non-public
 * constructor with a TestHidDevice, so no hardware is needed. The test then reads the reports
 * written to the device's stream, queues input reports for the driver to read, or disposes the
 * stream to act as an unplug. WaitFor polls a condition because input is handled in the
 * background. Each test disposes its driver in finally.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using global::LanleLio;
using global::LanleLio.Mapper;
using Xunit;

namespace SimHub.Tests.LanleLio
{
    public class DriverTests
    {
        /// <summary>
        /// The drivers are built by their GetDevice from the connected HID devices; here the device is
        /// handed to the same constructor.
        /// </summary>
        private static T Open<T>(params object[] args)
        {
            // Picks the only non-public instance constructor with as many parameters as args.
            // Single throws if none or several match, and Invoke needs the argument types to fit.
            var ctor = typeof(T).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(i => i.GetParameters().Length == args.Length);
            return (T)ctor.Invoke(args);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls every 10 ms for up to 5 s, then checks once more, so a condition met at the
            // deadline still counts.
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
            return condition();
        }

        [Fact]
        public void CubeControlsWritesEachPageOfLedsAsNibblesInItsReport()
        {
            var device = new TestHidDevice();
            // Physical slots: LED 0 at 0, button 0 at 1, ten ignored slots 2 to 11, then LED 1 at
            // 12.
            var mapper = new PhysicalMapper(new LedMap(0), new ButtonMap(0), new IgnoreGroupMap(10), new LedMap(1));
            var state = new LedDeviceState(new[] { Color.FromArgb(0xA0, 0x50, 0xF0), Color.FromArgb(0x80, 0x40, 0x20) }, new[] { Color.FromArgb(0x10, 0x20, 0x30) }, null, null, null);
            var driver = Open<CubeControlsLedsDriverV2>(device, mapper, -1, 4, 0);
            try
            {
                Assert.True(driver.IsConnected);
                Assert.True(driver.SendLeds(state, true));

                var writes = device.Stream.Writes;
                // Pages 0, 1 and 3, then page 2 last; each report is id 3, page, 18 bytes of nibbles.
                Assert.Equal(new byte[] { 0, 1, 3, 2 }, writes.Select(i => i[1]).ToArray());
                Assert.All(writes, i => Assert.Equal(new byte[] { 3 }, i.Take(1)));
                // Each LED takes three nibbles, low nibble first. LED 0 (A0, 50, F0) gives A, 5, F
                // and button 0 (10, 20, 30) gives 1, 2, 3, packed as 5A, 1F, 32. 18 bytes hold 36
                // nibbles, or 12 LEDs a page, which is why slot 12 starts page 1.
                Assert.Equal(new byte[] { 3, 0, 0x5A, 0x1F, 0x32, 0, 0 }, writes[0].Take(7));
                // Physical LED 12 opens page 1.
                Assert.Equal(new byte[] { 3, 1, 0x48, 0x02, 0 }, writes[1].Take(5));
                // An unchanged state within 30 ms is not sent again.
                Assert.False(driver.SendLeds(state, false));
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void CubeControlsReadsTheEncoderPositionFromAnInputReportAndRelightsItsLed()
        {
            var device = new TestHidDevice();
            // Report 2 is queued first and must be ignored; report 1 then gives position 3.
            device.InputReports.Enqueue(new byte[] { 2, 0, 9 });
            device.InputReports.Enqueue(new byte[] { 1, 0, 3 });
            var mapper = new PhysicalMapper(new ButtonEncoderPositionMap(0, 0, 3, 1));
            var state = new LedDeviceState(null, new[] { Color.FromArgb(0x10, 0x10, 0x10), Color.FromArgb(0xF0, 0xF0, 0xF0) }, null, null, null);
            var driver = Open<CubeControlsLedsDriverV2>(device, mapper, -1, 1, 2);
            try
            {
                // Only report id 1 carries the position: encoder 0 stands at 3, so LED 0 takes button 1.
                var expected = new byte[] { 3, 0, 0xFF, 0x0F };
                // SendLeds is retried until the page 0 write shows button 1's colour: F0, F0, F0
                // packs to FF, 0F. Retrying is needed because the input report is read in the
                // background.
                Assert.True(WaitFor(() => driver.SendLeds(state, true) && expected.SequenceEqual(device.Stream.Writes.Last(i => i[1] == 0).Take(4))));
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void CubeControlsMarksTheDeviceDisconnectedWhenItsReadsFail()
        {
            var device = new TestHidDevice();
            var driver = Open<CubeControlsLedsDriverV2>(device, new PhysicalMapper(new LedMap(0)), -1, 1, 2);
            try
            {
                // The device is unplugged: every read of its stream now fails.
                device.Stream.Dispose();
                // IsConnected turns false once the failed read is seen; WaitFor allows up to 5 s
                // for it.
                Assert.True(WaitFor(() => !driver.IsConnected));
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void SimagicWheelMarksTheDeviceDisconnectedWhenItsReadsFail()
        {
            var device = new DescribedHidDevice();
            // Uses DescribedHidDevice, which answers GetRawReportDescriptor with a declared input
            // report.
            var driver = Open<SimagicWheelDriver>(device, new PhysicalMapper(new LedMap(0)), 1, null, 0);
            try
            {
                device.Stream.Dispose();
                Assert.True(WaitFor(() => !driver.IsConnected));
            }
            finally
            {
                driver.Dispose();
            }
        }

        /// <summary>
        /// Declares input report 1 with eight one-bit vendor values.
        /// </summary>
        private class DescribedHidDevice : TestHidDevice
        {
            public override byte[] GetRawReportDescriptor() => new byte[]
            {
                0x06, 0x00, 0xFF, 0x09, 0x01, 0xA1, 0x01, 0x85, 0x01, 0x15, 0x00, 0x25, 0x01,
                0x75, 0x01, 0x95, 0x08, 0x09, 0x01, 0x81, 0x02, 0xC0,
            };
        }

        [Fact]
        public void SyvatiaHapticReadsPedalAxesFromAnInputReportAndWritesMotorGains()
        {
            var device = new TestHidDevice();
            var controller = new TestHidDevice(inputLength: 21);
            // Report 1 holds three 12-bit axes, little endian, stored back to front.
            controller.InputReports.Enqueue(new byte[] { 1, 0xFF, 0x0F, 0xFF, 0x07, 0, 0 });
            var driver = Open<SyvatiaHaptic>(device, controller);
            try
            {
                // Axis 2 is 0x0FFF = 4095, giving 1; axis 1 is 0x07FF = 2047, giving 2047/4095;
                // axis 0 is 0. Values are rounded to 4 places and compared within 1e-3.
                Assert.True(WaitFor(() => driver.AxisStates[2] > 0));
                Assert.Equal(new[] { 0, 2047 / 4095.0, 1 }, driver.AxisStates.Select(i => Math.Round(i, 4)).ToArray(), new RoundedComparer());

                var states = new MotorStates();
                states.States[1] = new MotorState { Gain = 0.75, Frequency = 50 };
                // Gain 0.75 is written as byte 75 in a single 63-byte report with id 2, after the
                // command text.
                Assert.True(driver.Motors(states, false));
                var report = Assert.Single(device.Stream.Writes);
                Assert.Equal(63, report.Length);
                Assert.Equal(new byte[] { 2 }.Concat("$ctrPWM2\0".Select(c => (byte)c)).Concat(new byte[] { 75, 0 }), report.Take(12));
                // Unchanged motors are not written again.
                Assert.False(driver.Motors(states, false));
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void SyvatiaHapticKeepsReadingPedalAxesAfterAReadTimeout()
        {
            var device = new TestHidDevice();
            var controller = new TestHidDevice(inputLength: 21);
            var driver = Open<SyvatiaHaptic>(device, controller);
            try
            {
                // Pedals at rest send nothing for longer than the stream's 3 s read timeout.
                Thread.Sleep(3500);
                lock (controller.InputReports)
                {
                    controller.InputReports.Enqueue(new byte[] { 1, 0xFF, 0x0F, 0, 0, 0, 0 });
                }
                // The late report must still reach AxisStates and the device must stay connected,
                // so a read timeout is not taken as an unplug.
                Assert.True(WaitFor(() => driver.AxisStates[2] > 0));
                Assert.True(driver.IsConnected);
            }
            finally
            {
                driver.Dispose();
            }
        }

        /// <summary>
        /// Tolerance comparer: GetHashCode is the same for all values, so Equals decides, and it
        /// treats values within 1e-3 as equal.
        /// </summary>
        private class RoundedComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-3;
            public int GetHashCode(double obj) => 0;
        }
    }
}
