using System;
using System.IO.MemoryMappedFiles;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// Opens the shared memory block that the host fills with a frame (named in DrawRequest.MMFName)
    /// and keeps it open while the name stays the same.
    /// </summary>
    public class MMFHelper : IDisposable
    {
        private string openedName;
        private MemoryMappedFile mmf;
        private MemoryMappedViewAccessor accessor;
        private unsafe byte* pointer;

        /// <summary>
        /// The start of the named block; a new name closes the previous one.
        /// </summary>
        public unsafe byte* GetPointer(string mmfName)
        {
            if (pointer == null || openedName != mmfName)
            {
                Dispose();
                mmf = MemoryMappedFile.OpenExisting(mmfName, MemoryMappedFileRights.ReadWrite);
                accessor = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.ReadWrite);
                byte* p = null;
                accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
                pointer = p + accessor.PointerOffset;
                openedName = mmfName;
            }
            return pointer;
        }

        public unsafe void Dispose()
        {
            if (pointer != null)
                accessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            pointer = null;
            openedName = null;
            accessor?.Dispose();
            accessor = null;
            mmf?.Dispose();
            mmf = null;
        }
    }
}
