using System;
using System.IO;
using System.Text;

namespace TaltaZa.Shell
{
    /// <summary>
    /// Reads the target of a Windows shortcut (.lnk) from the file itself (the published Shell Link
    /// binary format): the local base path of its LinkInfo, plus the common path suffix.
    /// </summary>
    public static class ShellLinkHelper
    {
        /// <summary>
        /// Returns the target path, or null when the shortcut holds no local path.
        /// </summary>
        public static string ResolveShortcut(string shortcutPath)
        {
            var bytes = File.ReadAllBytes(shortcutPath);
            if (bytes.Length < 0x4C || BitConverter.ToUInt32(bytes, 0) != 0x4C)
            {
                throw new InvalidDataException("Not a shell link: " + shortcutPath);
            }
            var flags = BitConverter.ToUInt32(bytes, 0x14);
            var pos = 0x4C;
            // HasLinkTargetIDList
            if ((flags & 1) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(bytes, pos);
            }
            // HasLinkInfo
            if ((flags & 2) == 0)
            {
                return null;
            }
            var linkInfoFlags = BitConverter.ToUInt32(bytes, pos + 8);
            // VolumeIDAndLocalBasePath
            if ((linkInfoFlags & 1) == 0)
            {
                return null;
            }
            var localBasePath = ReadAnsi(bytes, pos + (int)BitConverter.ToUInt32(bytes, pos + 16));
            var suffix = ReadAnsi(bytes, pos + (int)BitConverter.ToUInt32(bytes, pos + 24));
            return string.IsNullOrEmpty(suffix) ? localBasePath : Path.Combine(localBasePath, suffix);
        }

        private static string ReadAnsi(byte[] bytes, int offset)
        {
            var end = offset;
            while (end < bytes.Length && bytes[end] != 0)
            {
                end++;
            }
            return Encoding.Default.GetString(bytes, offset, end - offset);
        }
    }
}
