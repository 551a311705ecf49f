using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;

namespace NamedPipeWrapper.IO
{
    /// <summary>
    /// Reads and writes whole objects on a pipe stream: a 4-byte length, then the binary-serialized object.
    /// </summary>
    public class PipeStreamWrapper<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        private readonly BinaryFormatter formatter = new BinaryFormatter();
        private readonly object writeLock = new object();

        public PipeStreamWrapper(PipeStream stream)
        {
            BaseStream = stream;
        }

        public PipeStream BaseStream { get; }

        public bool IsConnected => BaseStream.IsConnected;

        /// <summary>
        /// Blocks until one object arrives; returns null when the other end has closed the pipe.
        /// </summary>
        public TRead ReadObject()
        {
            // A 4-byte length in BitConverter's machine byte order. Both ends must share that
            // order.
            var header = ReadExactly(4);
            if (header == null)
                return null;
            var length = BitConverter.ToInt32(header, 0);
            // Returns null if the pipe closes partway through a message, and the partial data is
            // dropped.
            var data = ReadExactly(length);
            if (data == null)
                return null;
            using (var ms = new MemoryStream(data))
            {
                return (TRead)formatter.Deserialize(ms);
            }
        }

        public void WriteObject(TWrite obj)
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                formatter.Serialize(ms, obj);
                data = ms.ToArray();
            }
            // Keeps one message's prefix and body together when several threads write.
            lock (writeLock)
            {
                BaseStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                BaseStream.Write(data, 0, data.Length);
                BaseStream.Flush();
            }
        }

        public void Close()
        {
            BaseStream.Dispose();
        }

        /// <summary>
        /// Read may return fewer bytes than asked, so it loops until count is reached. A Read
        /// returning zero or less means end of stream and returns null. A count of 0 returns an
        /// empty array without reading.
        /// </summary>
        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = BaseStream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }
    }
}
