using System;
using System.Linq;

namespace SimHub.BitmapDisplay.Syvatia
{
    /// <summary>
    /// An instance for device infos
    /// </summary>
    public class SyvatiaInstanceInfo
    {
        public SyvatiaVersionInfo Model { get; set; }
    }

    public class SyvatiaVersionInfo
    {
        public UInt16 Width;
        public UInt16 Height;

        // Major.Minor.Revision
        public byte Major;
        public byte Minor;
        public byte Revision;

        /// <summary>
        /// To parse version and infos from raw bytes
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static SyvatiaVersionInfo ParseVersion(byte[] data)
        {
            // Needs at least 7 bytes: width and height as 2 bytes each in machine byte order, then
            // major, minor and revision; shorter input throws. For example, 40 01 F0 00 gives
            // width 320 and height 240.
            SyvatiaVersionInfo retval = new SyvatiaVersionInfo();
            int i = 0;

            retval.Width = BitConverter.ToUInt16(data, i);
            i += 2;

            retval.Height = BitConverter.ToUInt16(data, i);
            i += 2;

            retval.Major = data[i++];
            retval.Minor = data[i++];
            retval.Revision = data[i++];

            return retval;
        }
    }
}
