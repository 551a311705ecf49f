using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace GameReaderCommon
{
    public partial class SharedMemoryReaderLegacy<T>
    {
        /// <summary>
        /// Copies the start of the mapping into a T laid out as the game writes it; default when no
        /// mapping is open.
        /// </summary>
        private static T ReadMemoryMappedFile(MemoryMappedFile file)
        {
            if (file == null)
            {
                return default(T);
            }
            var size = Marshal.SizeOf(typeof(T));
            var buffer = new byte[size];
            using (var stream = file.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
            {
                int read = 0;
                while (read < size)
                {
                    var n = stream.Read(buffer, read, size - read);
                    if (n <= 0) break;
                    read += n;
                }
            }
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
