using System;

namespace SimHub.BitmapDisplay.MMF.V3
{
    public static unsafe class FixedAsciiBufferHelper
    {
        /// <summary>
        /// Stops at the first zero byte or at maxLength; bytes outside ASCII decode to '?'.
        /// </summary>
        public static string Read(byte* buffer, int maxLength)
        {
            int length = 0;

            // Manually find the length up to the maximum size or a null terminator
            for (int i = 0; i < maxLength && buffer[i] != 0; i++)
            {
                // Length ends up as the index of the terminator, or maxLength when no zero byte is
                // found.
                length = i + 1; // Count the valid characters
            }

            // Create a string from the valid characters in the buffer
            return System.Text.Encoding.ASCII.GetString(buffer, length);
        }

        public static void Write(byte* buffer, int maxLength, string value)
        {
            // Manually clear the buffer by setting each byte to 0
            for (int i = 0; i < maxLength; i++)
            {
                buffer[i] = 0;
            }

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Calculate how many characters we can copy
            int len = Math.Min(value.Length, maxLength - 1);

            // Manually copy the contents of the string to the buffer
            for (int i = 0; i < len; i++)
            {
                // Characters are truncated to their low byte, so text outside ASCII is stored
                // altered.
                buffer[i] = (byte)value[i];
            }
        }
    }
}
