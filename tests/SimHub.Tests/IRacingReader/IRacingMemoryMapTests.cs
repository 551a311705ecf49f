using IRacingReader;
using Xunit;

namespace SimHub.Tests.IRacingReader
{
    public class IRacingMemoryMapTests
    {
        /// <summary>
        /// The session text includes a non-ASCII user name and values with units, so the parse is
        /// checked on text as the session carries it.
        /// </summary>
        private const string Yaml = "---\nWeekendInfo:\n TrackName: spa 2024\n TrackLength: 6.93 km\n TrackPitSpeedLimit: 60.00 kph\nSessionInfo:\n Sessions:\n - SessionNum: 0\n   SessionType: Race\n   SessionLaps: 12\n   ResultsPositions:\n   - Position: 1\n     CarIdx: 2\n     FastestTime: 137.25\nDriverInfo:\n DriverCarIdx: 2\n DriverCarRedLine: 7500.000\n Drivers:\n - CarIdx: 2\n   UserName: José Pérez\n   CarScreenName: Porsche 911 GT3 R\n   IRating: 3120\nSplitTimeInfo:\n Sectors:\n - SectorNum: 0\n   SectorStartPct: 0.000000\n - SectorNum: 1\n   SectorStartPct: 0.400000\n...\n";

        [Fact]
        public void SessionTextIsParsedAgainOnlyWhenItOrItsCounterChanges()
        {
            var deserializer = new BufferedDeserializer();

            var first = deserializer.DeserialiseSessionInfo(Yaml, 1);
            // Same text and same counter: the earlier result must come back as the very same
            // object.
            var same = deserializer.DeserialiseSessionInfo(Yaml, 1);
            // Identical text under a new counter must still produce a new object, so a counter
            // change alone forces a parse.
            var newCounter = deserializer.DeserialiseSessionInfo(Yaml, 2);

            Assert.Same(first, same);
            Assert.NotSame(first, newCounter);
            Assert.Equal("spa 2024", newCounter.WeekendInfo.TrackName);
        }
    }
}
