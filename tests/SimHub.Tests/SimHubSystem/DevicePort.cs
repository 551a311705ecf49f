using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Ports;
using System.Text;
using Xunit;

namespace SimHub.Tests.SimHubSystem
{
    /// <summary>
    /// Stand-in for the device at the other end of the cable: what the port writes lands in
    /// ToDevice, what the test queues in FromDevice is what the port reads.
    /// </summary>
    public class DevicePort : SHSerialPort
    {
        public readonly BlockingCollection<byte> ToDevice = new BlockingCollection<byte>();
        public readonly BlockingCollection<byte> FromDevice = new BlockingCollection<byte>();
        private volatile bool open;

        public DevicePort() : base("DEVTEST" + Guid.NewGuid().ToString("N")) { }

        public override bool IsOpen => open;
        // Mono's SerialPort has no ReceivedBytesThreshold.
        public override int ReceivedBytesThreshold { get; set; }
        protected override void OpenInternal() => open = true;
        protected override void CloseInternal() { open = false; FromDevice.CompleteAdding(); }
        protected override void WriteInternal(byte[] buffer, int offset, int count)
        {
            if (FailNextWrites > 0) { FailNextWrites--; throw new IOException("device gone"); }
            for (int i = 0; i < count; i++) ToDevice.Add(buffer[offset + i]);
        }
        protected override void WriteInternal(string text) => WriteInternal(Encoding.GetEncoding(1252).GetBytes(text), 0, text.Length);
        public override void BaseStreamFlush() { }
        public override int ReadByte() => FromDevice.Take();
        public override int BytesToRead => FromDevice.Count;
        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = 0;
            buffer[offset + n++] = FromDevice.Take();
            while (n < count && FromDevice.TryTake(out buffer[offset + n])) n++;
            return n;
        }
        public override void Dispose() { base.Dispose(); open = false; }

        /// <summary>
        /// Fails the next writes with an IOException, as a cable pulled for a moment does.
        /// </summary>
        public int FailNextWrites;

        public void Send(params byte[] bytes)
        {
            foreach (var b in bytes) FromDevice.Add(b);
            RaiseDataReceived(SerialData.Chars);
        }

        public byte[] Receive(int count)
        {
            var result = new byte[count];
            for (int i = 0; i < count; i++)
                Assert.True(ToDevice.TryTake(out result[i], 2000), "device got only " + i + " bytes");
            return result;
        }
    }

}
