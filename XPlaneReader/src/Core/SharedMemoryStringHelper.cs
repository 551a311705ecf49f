/*
 * Decodes a byte buffer as UTF-8 up to its first zero byte; it uses the whole buffer when there is
 * none and returns an empty string for null.
 */
using System;
using System.Text;

namespace XPlaneReader.Core
{
    public static class SharedMemoryStringHelper
    {
        public static string GetNullTerminatedString(byte[] buffer)
        {
            if (buffer == null) return string.Empty;
            int len = Array.IndexOf(buffer, (byte)0);
            if (len < 0) len = buffer.Length;
            return Encoding.UTF8.GetString(buffer, 0, len);
        }
    }
}
