/*
 * Decodes the screen's 7-byte model block into a pixel size and a three-part firmware version.
 */
using System;

namespace SimHub.BitmapDisplay.Syvatia
{
    public class SyvatiaVersionInfo
    {
        public UInt16 Width;
        public UInt16 Height;
        public byte Major;
        public byte Minor;
        public byte Revision;

        /// <summary>
        /// Needs at least 7 bytes, or the reads throw. For example, 56 03 E0 01 01 02 03 gives
        /// Width 854, Height 480, Major 1, Minor 2 and Revision 3.
        /// </summary>
        public static SyvatiaVersionInfo ParseVersion(byte[] data)
        {
            var info = new SyvatiaVersionInfo();
            int index = 0;

            // Width = data[0] | (data[1] << 8)
            info.Width = BitConverter.ToUInt16(data, index);
            index += 2;

            // Height = data[2] | (data[3] << 8)
            info.Height = BitConverter.ToUInt16(data, index);
            index += 2;

            // Major = data[4]
            info.Major = data[index++];

            // Minor = data[5]
            info.Minor = data[index++];

            // Revision = data[6]
            info.Revision = data[index++];

            return info;
        }
    }
}
