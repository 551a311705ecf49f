// Stand-in for Windows.Storage.Streams (byte buffers and their reader and writer); only what
// SimHub.Bluetooth calls.
using System;
using System.Collections.Generic;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal class ByteBuffer : IBuffer
    {
        public ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public uint Length => (uint)Bytes.Length;
    }

    /// <summary>
    /// Reads a buffer from its start.
    /// </summary>
    public sealed class DataReader
    {
        private readonly byte[] bytes;
        private int position;

        private DataReader(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(((ByteBuffer)buffer).Bytes);

        /// <summary>
        /// Fills value; throws when fewer bytes are left than it holds.
        /// </summary>
        public void ReadBytes(byte[] value)
        {
            if (value.Length > bytes.Length - position)
                throw new InvalidOperationException("The operation attempted to access data outside the valid range");
            Array.Copy(bytes, position, value, 0, value.Length);
            position += value.Length;
        }
    }

    /// <summary>
    /// Collects bytes until DetachBuffer hands them out as a buffer and starts afresh.
    /// </summary>
    public sealed class DataWriter
    {
        private List<byte> bytes = new List<byte>();

        public void WriteBytes(byte[] value)
        {
            bytes.AddRange(value);
        }

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(bytes.ToArray());
            bytes = new List<byte>();
            return buffer;
        }
    }
}
