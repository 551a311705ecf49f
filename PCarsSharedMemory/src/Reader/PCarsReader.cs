using System;
using GameReaderCommon;
using PCarsSharedMemory.Models;

namespace PCarsSharedMemory.Reader
{
    /// <summary>
    /// Reads Project CARS 1's "$pcars$" block.
    /// </summary>
    public class PCarsReader : IDisposable
    {
        public const string MapName = "$pcars$";

        private readonly SharedMemoryReader<PCarsSharedMemoryLayout> reader = new SharedMemoryReader<PCarsSharedMemoryLayout>(MapName, true);

        public void Start() => reader.Start();

        public void Stop() => reader.Stop();

        public bool IsRunning => reader.IsRunning;

        public PCarsAPIStruct GetData() => PCarsAPIStruct.FromLayout(reader.Read());

        public void Dispose() => reader.Dispose();
    }
}
