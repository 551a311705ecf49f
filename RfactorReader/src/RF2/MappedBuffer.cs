using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace CrewChiefV4.rFactor2_V2.sharedMemoryReaders
{
    /// <summary>
    /// One named shared-memory buffer that a game plugin publishes: opened read-only on Connect,
    /// then each GetMappedData copies the whole block and lays it out as T.
    /// </summary>
    public class MappedBuffer<T> : IDisposable where T : struct
    {
        private readonly string bufferName;
        /// <summary>
        /// Computed once from T's marshalled layout. Each read copies exactly this many bytes.
        /// </summary>
        private readonly int bufferSize = Marshal.SizeOf(typeof(T));
        private MemoryMappedFile memoryMappedFile;
        private byte[] buffer;

        public MappedBuffer(string bufferName)
        {
            this.bufferName = bufferName;
        }

        /// <summary>
        /// False while the game (or its plugin) has not created the buffer.
        /// </summary>
        public bool Connect()
        {
            // Calling this again while open returns true without reopening, so callers can use it
            // as a cheap "is it there yet" check on every read.
            if (memoryMappedFile != null)
                return true;
            try
            {
                memoryMappedFile = MemoryMappedFile.OpenExisting(bufferName, MemoryMappedFileRights.Read);
                // One array per connection, reused by every GetMappedData. Concurrent reads on one
                // instance would share it, and the readers serialise them with their own lock.
                buffer = new byte[bufferSize];
                return true;
            }
            catch (Exception)
            {
                // Drops whatever was opened before the failure, so the next Connect starts from
                // nothing.
                Disconnect();
                return false;
            }
        }

        public void Disconnect()
        {
            memoryMappedFile?.Dispose();
            memoryMappedFile = null;
            buffer = null;
        }

        public T GetMappedData()
        {
            if (memoryMappedFile == null)
                throw new InvalidOperationException(bufferName + " is not open");
            // A size of 0 maps from the offset to the end of the mapping.
            using (var view = memoryMappedFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
            {
                var read = 0;
                // Stream.Read may return fewer bytes than asked for, so this loops until
                // bufferSize bytes are read or the stream returns 0.
                while (read < bufferSize)
                {
                    var n = view.Read(buffer, read, bufferSize - read);
                    if (n <= 0) break;
                    read += n;
                }
            }
            return FromBytes(buffer);
        }

        private static T FromBytes(byte[] bytes)
        {
            // Pinned so the collector can't move the array while PtrToStructure reads from its
            // address. The finally block always releases the pin.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
