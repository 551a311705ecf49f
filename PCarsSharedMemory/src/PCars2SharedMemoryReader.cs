using System;
using GameReaderCommon;

namespace PCarsSharedMemory
{
    /// <summary>
    /// Reads the "$pcars2$" block. The game makes mSequenceNumber odd while it writes, so a sample
    /// caught mid-write is read again (a few times at most) until the number is even and unchanged.
    /// </summary>
    public abstract class PCars2SharedMemoryReader<T> : IDisposable where T : struct
    {
        public const string MapName = "$pcars2$";

        private readonly SharedMemoryReader<T> reader = new SharedMemoryReader<T>(MapName, true);

        protected abstract uint SequenceNumber(T data);

        public void Start() => reader.Start();

        public void Stop() => reader.Stop();

        public bool IsRunning => reader.IsRunning;

        public T GetData()
        {
            var data = reader.Read();
            for (int i = 0; i < 5; i++)
            {
                var sequence = SequenceNumber(data);
                if (sequence % 2 == 0)
                {
                    var again = reader.Read();
                    if (SequenceNumber(again) == sequence)
                        return again;
                    data = again;
                }
                else
                {
                    data = reader.Read();
                }
            }
            return data;
        }

        public void Dispose() => reader.Dispose();
    }
}
