using System;
using System.Dynamic;
using System.Text;
using SimHub.BitmapDisplay.Syvatia;
using Xunit;

namespace SimHub.Tests.BitmapDisplaySyvatia
{
    public class PackerTests
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("es_sc");

        // The service passes anonymous objects; those are private to its assembly, so the test
        // hands the same members in an ExpandoObject.
        private static dynamic Args(params (string name, int value)[] members)
        {
            var args = new ExpandoObject() as System.Collections.Generic.IDictionary<string, object>;
            foreach (var (name, value) in members)
                args[name] = value;
            return args;
        }

        [Fact]
        public void FrameAndLedHeadersCarryTheirSizesLittleEndian()
        {
            // 480 × 854 × 2 = 819840 = 0x000C8280. After the magic and the function byte come
            // offset 0 and that length, four bytes each, low byte first.
            byte[] frame = Packer.PackPCtl(Magic, 1, Args(("offset", 0), ("data_length", 480 * 854 * 2)));
            Assert.Equal(new byte[] { (byte)'e', (byte)'s', (byte)'_', (byte)'s', (byte)'c', 1, 0, 0, 0, 0, 0x80, 0x82, 0x0C, 0x00 }, frame);

            byte[] leds = Packer.PackPCtl(Magic, 5, Args(("num", 8), ("length", 24)));
            // From byte 5: function 5, then num and length in two bytes each, low byte first, then
            // four 0xFF bytes.
            Assert.Equal(new byte[] { 5, 8, 0, 24, 0, 0xFF, 0xFF, 0xFF, 0xFF }, new ArraySegment<byte>(leds, 5, 9));
        }

        [Fact]
        public void UnknownFunctionsAndBadMagicAreRefused()
        {
            Assert.Throws<ArgumentException>(() => Packer.PackPCtl(Magic, 3, Args()));
            // A magic of four bytes is refused, as is function 3.
            Assert.Throws<ArgumentException>(() => Packer.PackDirectMode(new byte[4], 1, 0, 0));
        }
    }
}
