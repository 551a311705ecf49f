using System.Text;
using GSIReader.Condor;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    public class CondorTests
    {
        [Fact]
        public void KeyValueLinesFillTheKnownFieldsAndSkipTheRest()
        {
            // An unknown key, a line with two '=' and an empty line are mixed in. Each must be
            // skipped without stopping the parse of later lines such as altitude.
            var datagram = Encoding.UTF8.GetBytes("time=1.5\r\nairspeed=31.25\r\nvario=-0.5\r\nunknown=7\r\nbroken=1=2\r\n\r\naltitude=812.5\r\n");

            using (var reader = new CondorReader(GameLink.FreeUdpPort()))
            {
                var telemetry = reader.Convert(datagram);

                Assert.Equal(1.5f, telemetry.time);
                // The time is taken as hours: 1.5 × 3,600,000 ms = 5,400,000 ms.
                Assert.Equal(5400000f, telemetry.timeMs);
                Assert.Equal(31.25f, telemetry.airspeed);
                Assert.Equal(-0.5f, telemetry.vario);
                Assert.Equal(812.5f, telemetry.altitude);
            }
        }
    }
}
