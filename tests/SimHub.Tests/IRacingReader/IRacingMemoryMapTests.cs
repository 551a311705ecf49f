using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using iRacingSDK;
using IRacingReader;
using Xunit;

namespace SimHub.Tests.IRacingReader
{
    public class IRacingMemoryMapTests
    {
        private const string Yaml = "---\nWeekendInfo:\n TrackName: spa 2024\n TrackLength: 6.93 km\n TrackPitSpeedLimit: 60.00 kph\nSessionInfo:\n Sessions:\n - SessionNum: 0\n   SessionType: Race\n   SessionLaps: 12\n   ResultsPositions:\n   - Position: 1\n     CarIdx: 2\n     FastestTime: 137.25\nDriverInfo:\n DriverCarIdx: 2\n DriverCarRedLine: 7500.000\n Drivers:\n - CarIdx: 2\n   UserName: José Pérez\n   CarScreenName: Porsche 911 GT3 R\n   IRating: 3120\nSplitTimeInfo:\n Sectors:\n - SectorNum: 0\n   SectorStartPct: 0.000000\n - SectorNum: 1\n   SectorStartPct: 0.400000\n...\n";

        private static void Var(byte[] m, int index, int type, int offset, int count, string name)
        {
            var h = 112 + index * 144;
            BitConverter.GetBytes(type).CopyTo(m, h);
            BitConverter.GetBytes(offset).CopyTo(m, h + 4);
            BitConverter.GetBytes(count).CopyTo(m, h + 8);
            Encoding.ASCII.GetBytes(name).CopyTo(m, h + 16);
        }

        /// <summary>
        /// The test stands in for iRacing: it publishes the memory map (header, variable headers,
        /// two telemetry buffers and the session YAML) and checks the sample the listener raises.
        /// </summary>
        [Fact]
        public void MemoryMapBecomesTelemetryAndSessionData()
        {
            var m = new byte[8192];
            const int session = 1024, buf0 = 4096, buf1 = 6144;
            BitConverter.GetBytes(2).CopyTo(m, 0);      // ver
            BitConverter.GetBytes(1).CopyTo(m, 4);      // status: connected
            BitConverter.GetBytes(60).CopyTo(m, 8);     // tick rate
            BitConverter.GetBytes(3).CopyTo(m, 12);     // session info update
            BitConverter.GetBytes(2048).CopyTo(m, 16);  // session info length
            BitConverter.GetBytes(session).CopyTo(m, 20);
            BitConverter.GetBytes(5).CopyTo(m, 24);     // vars
            BitConverter.GetBytes(112).CopyTo(m, 28);
            BitConverter.GetBytes(2).CopyTo(m, 32);     // buffers
            BitConverter.GetBytes(64).CopyTo(m, 36);
            BitConverter.GetBytes(5).CopyTo(m, 48); BitConverter.GetBytes(buf0).CopyTo(m, 52);
            BitConverter.GetBytes(7).CopyTo(m, 64); BitConverter.GetBytes(buf1).CopyTo(m, 68);
            Var(m, 0, 5, 0, 1, "SessionTime");
            Var(m, 1, 4, 8, 1, "LapDistPct");
            Var(m, 2, 3, 12, 1, "SessionFlags");
            Var(m, 3, 2, 16, 3, "CarIdxTrackSurface");
            Var(m, 4, 1, 28, 3, "CarIdxOnPitRoad");
            Encoding.GetEncoding("ISO-8859-1").GetBytes(Yaml).CopyTo(m, session);
            BitConverter.GetBytes(10.0).CopyTo(m, buf0);
            BitConverter.GetBytes(321.5).CopyTo(m, buf1);
            BitConverter.GetBytes(0.5f).CopyTo(m, buf1 + 8);
            BitConverter.GetBytes((int)(SessionFlags.Green | SessionFlags.Servicible)).CopyTo(m, buf1 + 12);
            BitConverter.GetBytes(-1).CopyTo(m, buf1 + 16);
            BitConverter.GetBytes(3).CopyTo(m, buf1 + 20);
            BitConverter.GetBytes(1).CopyTo(m, buf1 + 24);
            m[buf1 + 28 + 2] = 1;

            DataSample sample = null;
            var received = new ManualResetEventSlim();
            Action<DataSample> handler = s => { sample = s; received.Set(); };
            using (var map = MemoryMappedFile.CreateNew(DataFeed.MemMapFileName, m.Length))
            {
                using (var view = map.CreateViewStream())
                {
                    view.Write(m, 0, m.Length);
                }
                iRacing.NewData += handler;
                iRacing.StartListening();
                try
                {
                    Assert.True(received.Wait(5000));
                }
                finally
                {
                    iRacing.StopListening();
                    iRacing.NewData -= handler;
                }
            }

            var t = sample.Telemetry;
            Assert.Equal(321.5, t.SessionTime);
            Assert.True(t.SessionFlags.HasFlag(SessionFlags.Green));
            Assert.False(t.HasData(0));
            Assert.True(t.HasData(2));
            Assert.Equal(TrackLocation.InPitStall, t.CarIdxTrackSurface[2]);
            Assert.True(t.CarIdxOnPitRoad[2]);
            Assert.Equal(1, t.RaceLapSector.Sector);

            var sd = sample.SessionData;
            Assert.Equal(3, sd.InfoUpdate);
            Assert.Equal("6.93 km", sd.WeekendInfo.TrackLength);
            Assert.Equal("José Pérez", sd.DriverInfo.Drivers[0].UserName);
            Assert.Equal(3120, sd.DriverInfo.Drivers[0].IRating);
            Assert.Equal(137.25, sd.SessionInfo.Sessions[0].ResultsPositions[0].FastestTime);
            Assert.Equal(7500, sd.DriverInfo.DriverCarRedLine);
            Assert.True(sd.Dictionnary.ContainsKey("SplitTimeInfo"));
        }

        [Fact]
        public void SessionTextIsParsedAgainOnlyWhenItOrItsCounterChanges()
        {
            var deserializer = new BufferedDeserializer();

            var first = deserializer.DeserialiseSessionInfo(Yaml, 1);
            var same = deserializer.DeserialiseSessionInfo(Yaml, 1);
            var newCounter = deserializer.DeserialiseSessionInfo(Yaml, 2);

            Assert.Same(first, same);
            Assert.NotSame(first, newCounter);
            Assert.Equal("spa 2024", newCounter.WeekendInfo.TrackName);
        }
    }
}
