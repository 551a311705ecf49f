using System;
using System.Collections.Generic;
using System.Threading;
using HidSharp;

namespace SimHub.Tests.LanleLio
{
    /// <summary>
    /// Stands in for a HID device (the device is outside): opening it gives a stream that records
    /// what the driver writes and hands out the input reports queued by the test.
    /// </summary>
    internal class TestHidDevice : HidDevice
    {
        private readonly int inputLength;
        private readonly int outputLength;

        public TestHidDevice(int inputLength = 64, int outputLength = 64)
        {
            this.inputLength = inputLength;
            this.outputLength = outputLength;
        }

        public TestHidStream Stream { get; private set; }

        /// <summary>
        /// Input reports the next stream opened on this device returns, in order.
        /// </summary>
        public Queue<byte[]> InputReports { get; } = new Queue<byte[]>();

        public override string DevicePath => "test-hid";
        public override int ProductID => 1;
        public override int VendorID => 1;
        public override int ReleaseNumberBcd => 0x100;
        public override string GetFileSystemName() => DevicePath;
        public override int GetMaxInputReportLength() => inputLength;
        public override int GetMaxOutputReportLength() => outputLength;
        public override int GetMaxFeatureReportLength() => 64;

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            Stream = new TestHidStream(this, InputReports);
            return Stream;
        }
    }

    internal class TestHidStream : HidStream
    {
        private readonly Queue<byte[]> input;
        private bool closed;

        public TestHidStream(HidDevice device, Queue<byte[]> input) : base(device)
        {
            this.input = input;
        }

        public List<byte[]> Writes { get; } = new List<byte[]>();

        public override int ReadTimeout { get; set; } = 500;
        public override int WriteTimeout { get; set; } = 500;

        /// <summary>
        /// Copies the next queued report; with none queued it waits up to ReadTimeout (or until the
        /// stream is closed) and throws, as a device stream does.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (input)
            {
                var until = DateTime.UtcNow.AddMilliseconds(ReadTimeout > 0 ? ReadTimeout : 500);
                while (input.Count == 0 && !closed && DateTime.UtcNow < until)
                {
                    Monitor.Wait(input, 20);
                }
                if (input.Count == 0)
                {
                    throw closed ? new ObjectDisposedException("stream") : new TimeoutException();
                }
                var report = input.Dequeue();
                var n = Math.Min(count, report.Length);
                Array.Copy(report, 0, buffer, offset, n);
                return n;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var copy = new byte[count];
            Array.Copy(buffer, offset, copy, 0, count);
            lock (Writes)
            {
                Writes.Add(copy);
            }
        }

        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            lock (input)
            {
                closed = true;
                Monitor.PulseAll(input);
            }
            base.Dispose(disposing);
        }
    }
}
