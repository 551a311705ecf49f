/*
 * Parses a fixed-layout heartbeat report into a SimagicBaseHeartbeat, checking a six-byte prefix
 * and the VID before reading the little-endian fields. TryParse doesn't throw on null or short
 * input; it returns false and leaves the result null. The file also holds a lock lookup keyed on
 * device path and a type for a base/wheel PID pair.
 */
using System;

namespace LanleLio
{
    /// <summary>
    /// Device heartbeat the SimagicBase base broadcasts on its command endpoint.
    /// Layout: 02 1f 88 00 01 05 [PID LE] [VID LE] [ver LE] [state LE] [uuid8] [encoderInfo4].
    /// </summary>
    internal sealed class SimagicBaseHeartbeat
    {
        public int Pid { get; set; }
        public int Vid { get; set; }
        public int Version { get; set; }
        public int State { get; set; }
        public ulong Uuid { get; set; }
        public byte[] EncoderInfo { get; set; }
    }

    internal static class SimagicBaseHeartbeatParser
    {
        public static bool TryParse(byte[] data, out SimagicBaseHeartbeat heartbeat)
        {
            heartbeat = null;
            // The four encoder bytes end at index 25, hence 26 bytes. Longer input is accepted and
            // the extra bytes are ignored.
            if (data == null || data.Length < 26)
                return false;

            if (data[0] != 0x02 || data[1] != 0x1f || data[2] != 0x88 || data[3] != 0x00 ||
                data[4] != 0x01 || data[5] != 0x05)
            {
                return false;
            }

            var pid = ReadUInt16(data, 6);
            var vid = ReadUInt16(data, 8);
            // Matches the SimagicVid constant in SimagicBaseDriver; any other VID is rejected.
            if (vid != 13936) // 0x3670
                return false;

            heartbeat = new SimagicBaseHeartbeat
            {
                Pid = pid,
                Vid = vid,
                Version = ReadUInt16(data, 10),
                State = ReadUInt16(data, 12),
                Uuid = ReadUInt64(data, 14),
                EncoderInfo = new[] { data[22], data[23], data[24], data[25] },
            };
            return true;
        }

        private static ushort ReadUInt16(byte[] data, int offset)
        {
            // Little-endian; for example, bytes 0x70, 0x36 give 0x3670.
            return (ushort)(data[offset] | (data[offset + 1] << 8));
        }

        private static ulong ReadUInt64(byte[] data, int offset)
        {
            // Byte i is shifted left by 8·i bits, so data[offset] is the least significant byte.
            ulong value = 0;
            for (int i = 0; i < 8; i++)
                value |= (ulong)data[offset + i] << (i * 8);
            return value;
        }

    }

    internal static class SimagicBaseHidWriteLock
    {
        /// <summary>
        /// Interning the upper-cased path gives one shared string object per path whatever its
        /// case, so every caller with the same path locks on the same object.
        /// </summary>
        public static object GetLock(HidSharp.HidDevice device)
        {
            var key = device?.DevicePath ?? String.Empty;
            return string.Intern(key.ToUpperInvariant());
        }
    }

    /// <summary>
    /// Pairs of (base PID, wheel PID) that are physically connected for SimagicBase bases.
    /// </summary>
    public sealed class SimagicBaseWheelConnection
    {
        public SimagicBaseWheelConnection(int basePid, int wheelPid)
        {
            BasePid = basePid;
            WheelPid = wheelPid;
        }

        public int BasePid { get; }
        public int WheelPid { get; }
    }
}
