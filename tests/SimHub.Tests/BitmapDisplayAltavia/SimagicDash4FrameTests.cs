using System.Linq;
using SimHub.BitmapDisplay.Altavia.Dash4;
using Xunit;

namespace SimHub.Tests.BitmapDisplayAltavia
{
    public class SimagicDash4FrameTests
    {
        [Fact]
        public void JpegIsSplitIntoChecksummedPacketsOfAtMost57344Bytes()
        {
            // 130000 = 2 × 57344 + 15312, so two full chunks and a short last one.
            var jpeg = Enumerable.Range(0, 130000).Select(i => (byte)i).ToArray();
            var packets = SimagicDash4Interface.simGenImageFrameForDash(800, 480, SimagicDash4Interface.ImageFormat.JPEG, 0x0102, jpeg, jpeg.Length);

            // 12 frame bytes + 64 header bytes + chunk + 2 checksum + 2 end bytes.
            Assert.Equal(new[] { 57344 + 80, 57344 + 80, 15312 + 80 }, packets.Select(p => p.Length));
            var last = packets[2];
            Assert.Equal(new byte[] { 0x55, 0xAA }, last.Take(2));
            Assert.Equal(new byte[] { 0xAA, 0x55 }, last.Skip(last.Length - 2));
            Assert.Equal((byte)2, last[10]); // group
            Assert.Equal((byte)3, last[11]); // command
            // Width and height go high byte first: 0x0320 = 800 and 0x01E0 = 480.
            Assert.Equal(new byte[] { 0x03, 0x20, 0x01, 0xE0 }, last.Skip(12).Take(4)); // 800 x 480
            // Packets are numbered from 0, so the third one is 2.
            Assert.Equal((byte)2, last[12 + 13]); // packet index
            // 0x3BD0 = 15312, high byte first.
            Assert.Equal(new byte[] { 0x3B, 0xD0 }, last.Skip(12 + 14).Take(2)); // chunk length 15312
            // The checksum sums every byte before it, the 55 AA start included, into 16 bits and
            // stores it high byte first.
            var sum = (ushort)last.Take(last.Length - 4).Sum(b => b);
            Assert.Equal(new[] { (byte)(sum >> 8), (byte)sum }, last.Skip(last.Length - 4).Take(2));
            // The chunk follows the 12 frame bytes and the 64 header bytes, and it resumes the
            // image at 2 × 57344.
            Assert.Equal(jpeg.Skip(2 * 57344), last.Skip(12 + 64).Take(15312));
        }
    }
}
