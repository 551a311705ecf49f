/*
 * Checks through the Win32 OpenFileMapping call whether a named memory-mapped file exists, and
 * opens it only if it does, returning null otherwise.
 */
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace TaltaZa.Extensions
{
    public static class MemoryMappedFileExtensions
    {
        private const uint FILE_MAP_READ = 0x0004;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern SafeFileHandle OpenFileMapping(
            uint dwDesiredAccess,
            bool bInheritHandle,
            string lpName);

        public static MemoryMappedFile TryOpenIfExists(this string mapName,
            MemoryMappedFileRights desiredAccessRights = MemoryMappedFileRights.ReadWrite,
            HandleInheritability inheritability = HandleInheritability.None)
        {
            if (!MemoryMappedFileExtensions.Exists(mapName))
            {
                return null;
            }

            // The caller's requested rights and inheritability apply only here, not in the
            // existence probe.
            return MemoryMappedFile.OpenExisting(mapName, desiredAccessRights, inheritability);
        }

        public static bool Exists(string mapName)
        {
            // The probe asks only for read access, and the using block closes the handle at once;
            // a null or invalid handle means no mapping could be opened.
            using (SafeFileHandle handle = OpenFileMapping(FILE_MAP_READ, false, mapName))
            {
                return !(handle == null || handle.IsInvalid);
            }
        }
    }
}
