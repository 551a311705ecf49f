using System.Drawing;
using System.Linq;
using System.Text;
using LanleLio;
using LanleLio.Mapper;
using SimHub.Tests.SimHubSystem;
using Xunit;

namespace SimHub.Tests.LanleLio
{
    public class StandardProtocolDriverTests
    {
        /// <summary>
        /// A board running the standard firmware at the end of the port: it answers the protocol queries with one line.
        /// </summary>
        private class StandardBoard : DevicePort
        {
            private readonly StringBuilder line = new StringBuilder();

            protected override void WriteInternal(byte[] buffer, int offset, int count)
            {
                base.WriteInternal(buffer, offset, count);
                var text = Encoding.ASCII.GetString(buffer, offset, count);
                // Each write is matched whole, so a query must arrive in a single write to get its
                // answer.
                var answer = text == "proto" ? "SIMHUB_1.0" : text == "ledsc" ? "2" : null;
                if (answer != null)
                    Send(Encoding.ASCII.GetBytes(answer + "\r\n"));
            }

            public override string ReadExisting()
            {
                var text = new StringBuilder();
                while (FromDevice.TryTake(out var b)) text.Append((char)b);
                return text.ToString();
            }

            public override string ReadLine()
            {
                line.Clear();
                // Blocks byte by byte until a newline; carriage returns are dropped.
                for (var b = ReadByte(); b != '\n'; b = ReadByte())
                    if (b != '\r') line.Append((char)b);
                return line.ToString();
            }
        }

        [Fact]
        public void TheLedFrameCarriesTheMappedColorsOfEachPhysicalLed()
        {
            var board = new StandardBoard();
            board.Open();
            // The second physical LED shows logical LED 0, the first one logical LED 1.
            var driver = StandardProtocolDriver.Open(board, new PhysicalMapper(new LedMap(1), new LedMap(0)), null);
            board.Receive(22); // the "proto" and "ledsc" queries

            var state = new LedDeviceState(new[] { Color.FromArgb(1, 2, 3), Color.FromArgb(4, 5, 6) }, new Color[0], new Color[0], new Color[0], new Color[0]);
            Assert.True(driver.SendLeds(state, false));

            // 6 bytes, the 5-byte "sleds", 2 × 3 colour bytes and 3 trailing bytes make 20.
            var frame = board.Receive(20);
            Assert.Equal("sleds", Encoding.ASCII.GetString(frame, 6, 5));
            Assert.Equal(new byte[] { 4, 5, 6, 1, 2, 3, 0xFF, 0xFE, 0xFD }, frame.Skip(11).ToArray());
            // An unchanged state without force is not sent again.
            Assert.False(driver.SendLeds(state, false));
        }
    }
}
