using System;
using CrewChiefV4.rFactor2_V2.sharedMemoryReaders;
using RfactorReader;
using rFactor1Data;

namespace CrewChiefV4.rFactor1
{
    /// <summary>
    /// Reads the "$rFactorShared$" block of the rFactor 1 shared memory map plugin (rFactor 1 and
    /// the games built on it). ReadGameData returns an RF1StructWrapper.
    /// </summary>
    public class RF1SharedMemoryReader : GameDataReader, IDisposable
    {
        /// <summary>
        /// The buffer is sized from Marshal.SizeOf(rfShared), so the struct layout must match the
        /// block.
        /// </summary>
        private readonly MappedBuffer<rfShared> buffer = new MappedBuffer<rfShared>(rFactor1Constants.MM_FILE_NAME);
        private bool initialised;

        public class RF1StructWrapper
        {
            public rfShared data;
        }

        protected override bool InitialiseInternal()
        {
            lock (this)
            {
                // Once connected, Connect is not called again. A failed attempt leaves initialised
                // false, so the next read retries.
                initialised = initialised || buffer.Connect();
                return initialised;
            }
        }

        public override object ReadGameData(bool forSpotter)
        {
            lock (this)
            {
                // The lock is reentrant, so calling InitialiseInternal while already holding it
                // does not block.
                if (!initialised && !InitialiseInternal())
                {
                    throw new GameDataReadException("Failed to initialise rFactor 1 shared memory");
                }
                return new RF1StructWrapper() { data = buffer.GetMappedData() };
            }
        }

        public override void Dispose()
        {
            lock (this)
            {
                buffer.Disconnect();
                initialised = false;
            }
        }
    }
}
