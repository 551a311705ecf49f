/*
 * Wraps one named memory-mapped file and copies a fixed-size block from its start into a struct of
 * type T. TryOpen must succeed before Read or Accessor is used, and Close releases the view and
 * the mapping. The exposed Accessor lets callers read parts of the block directly instead of
 * marshalling the whole struct.
 */
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using TaltaZa.Extensions;

namespace XPlaneReader.Core
{
    public class SharedMemoryReader<T> where T : struct
    {
        private MemoryMappedFile _mmf;
        private MemoryMappedViewAccessor _accessor;
        private readonly string _name;
        private readonly int _size;

        public MemoryMappedViewAccessor Accessor => _accessor;


        public SharedMemoryReader(string name, int size)
        {
            _name = name;
            _size = size;
        }


        /// <summary>
        /// Disposes any earlier view and mapping first, so a repeat call never keeps an old view.
        /// Returns false when no mapping with this name exists, leaving both fields null.
        /// </summary>
        public bool TryOpen(bool allowWrite)
        {
            _accessor?.Dispose();
            _accessor = null;

            _mmf?.Dispose();
            _mmf = null;

            var rights = allowWrite ? MemoryMappedFileRights.ReadWrite : MemoryMappedFileRights.Read;
            var access = allowWrite ? MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read;

            _mmf = MemoryMappedFileExtensions.TryOpenIfExists(_name, rights);

            if (_mmf != null)
            {
                _accessor = _mmf.CreateViewAccessor(0, _size, access);
            }

            return _mmf != null && _accessor != null;
        }

        /// <summary>
        /// Copies _size bytes into a managed buffer and pins it so Marshal.PtrToStructure can lay T
        /// out from its address. The pin is freed in finally even when marshalling throws.
        /// </summary>
        public T Read()
        {
            byte[] buffer = new byte[_size];
            _accessor.ReadArray(0, buffer, 0, buffer.Length);
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T)); }
            finally { handle.Free(); }
        }

        public void Close()
        {
            _accessor?.Dispose();
            _mmf?.Dispose();
        }
    }
}
