using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using GameReaderCommon;
using NR2003Reader;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    /// <summary>
    /// The test stands in for the NR2003 telemetry exporter: it publishes the block in a named map
    /// and reads it back through the reader NR2003Manager uses.
    /// </summary>
    public class NR2003Tests
    {
        /// <summary>
        /// Marshals the struct to bytes and writes them into a uniquely named map. The map stays
        /// open until the reader has returned its data and been stopped.
        /// </summary>
        private static Telemetry ReadThroughMap(Telemetry raw)
        {
            var name = "SHNR2003-" + Guid.NewGuid().ToString("N");
            var bytes = new byte[Marshal.SizeOf(typeof(Telemetry))];
            // The buffer is pinned so its address stays fixed while StructureToPtr writes into it.
            // It is released right after.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(raw, handle.AddrOfPinnedObject(), false);
            handle.Free();

            using (var map = MemoryMappedFile.CreateNew(name, bytes.Length))
            {
                using (var view = map.CreateViewStream())
                {
                    view.Write(bytes, 0, bytes.Length);
                }
                var reader = new SharedMemoryReaderLegacy<Telemetry>(name);
                try
                {
                    reader.Start();
                    var watch = Stopwatch.StartNew();
                    // Polls every 50 ms for up to 5 s until the reader has picked up the map.
                    while (!reader.IsRunning && watch.ElapsedMilliseconds < 5000)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.True(reader.IsRunning);
                    // The data is taken before the finally block stops the reader.
                    return reader.Data();
                }
                finally
                {
                    reader.Stop();
                }
            }
        }

        [Fact]
        public void ExporterBlockGivesThePlayersRecordAndPosition()
        {
            var raw = SharedMemoryHelper.CreateZeroInitialized<Telemetry>();
            raw.UpdateId = 7;
            // The player is car 5, listed third in the standings, so its expected position index
            // is 2.
            raw.CarsDataPLayerId = 5;
            raw.Cars[5].DriverEntryFilled = true;
            raw.Cars[5].DriverEntry.carFile = "cup.p04";
            raw.Cars[5].LastLapCrossing.crossedAt = 1200.5;
            raw.Cars[5].CurrentLap = 3;
            raw.Standings.numPositions = 3;
            raw.Standings.positions[0].carIdx = 9;
            raw.Standings.positions[1].carIdx = 0;
            raw.Standings.positions[2].carIdx = 5;
            raw.GaugeData.oilPress = 70;
            raw.CurrentWeekend.track = "daytona";
            raw.TireData.w[3].temp[2] = 180;

            var data = ReadThroughMap(raw);

            Assert.Equal(7, data.UpdateId);
            var player = data.GetPlayerCarsData().Value;
            Assert.True(player.DriverEntryFilled);
            Assert.Equal("cup.p04", player.DriverEntry.carFile);
            Assert.Equal(1200.5, player.LastLapCrossing.crossedAt);
            Assert.Equal(3, player.CurrentLap);
            Assert.Equal(2, data.Standings.position.FindIndex(i => i.carIdx == data.CarsDataPLayerId));
            Assert.Equal(70, data.GaugeData.oilPress);
            Assert.Equal("daytona", data.CurrentWeekend.track);
            Assert.Equal(180, data.TireData.w[3].temp[2]);
        }

        /// <summary>
        /// Entries past numPositions are not standings: car 0 off the list is not found in them, and
        /// a player id outside the car table gives no record.
        /// </summary>
        [Fact]
        public void OnlyListedPositionsAndKnownCarsCount()
        {
            var raw = SharedMemoryHelper.CreateZeroInitialized<Telemetry>();
            raw.Standings.numPositions = 1;
            raw.Standings.positions[0].carIdx = 4;

            // The second entry is still zero, which matches player id 0, yet nothing is found.
            // Only the first numPositions entries are in the list.
            Assert.Equal(-1, raw.Standings.position.FindIndex(i => i.carIdx == raw.CarsDataPLayerId));

            // kMaxCars is one past the last valid car index.
            raw.CarsDataPLayerId = Constants.kMaxCars;
            Assert.Null(raw.GetPlayerCarsData());
            // A default Telemetry gives no player record either.
            Assert.Null(default(Telemetry).GetPlayerCarsData());
        }
    }
}
