using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace F4SharedMem
{
    /// <summary>
    /// Reads the simulator's shared memory areas into a FlightData. The primary area is required;
    /// the other two are read when present. Areas are opened on demand and kept open.
    /// </summary>
    public sealed class Reader : IDisposable
    {
        public const string PrimaryAreaName = "FalconSharedMemoryArea";
        public const string SecondaryAreaName = "FalconSharedMemoryArea2";
        public const string IntellivibeAreaName = "FalconIntellivibeSharedMemoryArea";

        private MemoryMappedFile primary;
        private MemoryMappedFile secondary;
        private MemoryMappedFile intellivibe;
        private readonly object sync = new object();

        /// <summary>
        /// Null while the primary area does not exist, that is while the simulator is not running.
        /// </summary>
        public FlightData GetCurrentData()
        {
            // The lock stops two calls from opening the same area twice and stops Dispose from
            // closing an area mid-read.
            lock (sync)
            {
                // The other two areas are tried only after the primary area is open.
                if (!TryOpen(PrimaryAreaName, ref primary))
                {
                    return null;
                }

                var flight = Read<FlightDataPrimary>(primary);
                var data = new FlightData
                {
                    pitch = flight.pitch,
                    roll = flight.roll,
                    yaw = flight.yaw
                };

                if (TryOpen(SecondaryAreaName, ref secondary))
                {
                    data.vehicleACD = Read<FlightDataSecondary>(secondary).vehicleACD;
                }

                if (TryOpen(IntellivibeAreaName, ref intellivibe))
                {
                    data.IntellivibeData = Read<IntellivibeData>(intellivibe);
                }

                return data;
            }
        }

        private static bool TryOpen(string name, ref MemoryMappedFile file)
        {
            // Once opened, an area is reused without checking whether the simulator still runs.
            if (file != null)
            {
                return true;
            }
            try
            {
                file = MemoryMappedFile.OpenExisting(name, MemoryMappedFileRights.Read);
                return true;
            }
            catch (FileNotFoundException)
            {
                // Only a missing area counts as absent; any other exception reaches the caller.
                return false;
            }
        }

        private static T Read<T>(MemoryMappedFile file) where T : struct
        {
            // This is the marshaled size, so the view covers exactly one T.
            var size = Marshal.SizeOf(typeof(T));
            var bytes = new byte[size];
            using (var stream = file.CreateViewStream(0, size, MemoryMappedFileAccess.Read))
            {
                var read = 0;
                // Stream.Read may return fewer bytes than asked. If the stream ends early, the
                // rest of the buffer stays zero.
                while (read < size)
                {
                    var n = stream.Read(bytes, read, size - read);
                    if (n <= 0) break;
                    read += n;
                }
            }
            // The array is pinned so it cannot move while PtrToStructure copies from it.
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
            lock (sync)
            {
                primary?.Dispose();
                secondary?.Dispose();
                intellivibe?.Dispose();
                // Nulling the fields lets a later GetCurrentData open the areas again.
                primary = secondary = intellivibe = null;
            }
        }
    }
}
