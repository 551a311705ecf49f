using System;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    /// <summary>
    /// Byte helpers of the seat's TCP protocol. Numbers travel big-endian (most significant byte
    /// first): the parameter reply reads one-byte limits from the last byte of their 4-byte fields.
    /// </summary>
    internal static class Helpers
    {
        public static byte[] IntToByteArray(int value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static int ByteArrayToInt(byte[] buffer, int offset) => BitConverter.ToInt32(Ordered(buffer, offset), 0);

        public static float ByteArrayToFloat(byte[] buffer, int offset) => BitConverter.ToSingle(Ordered(buffer, offset), 0);

        public static bool ByteArrayToBool(byte[] buffer, int offset) => buffer[offset] != 0;

        public static int ReadInt(byte[] buffer, int offset) => ByteArrayToInt(buffer, offset);

        public static float ReadSingle(byte[] buffer, int offset) => ByteArrayToFloat(buffer, offset);

        public static float ClampBetween(float value, float min, float max) => Math.Max(min, Math.Min(max, value));

        private static byte[] Ordered(byte[] buffer, int offset)
        {
            var bytes = new byte[4];
            Array.Copy(buffer, offset, bytes, 0, 4);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
