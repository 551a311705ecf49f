using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using GameReaderCommon;
using GTR2SharedMemory.GTR2Data;
using RenbeLia.GTR2IW;
using RfactorReader;
using Xunit;

namespace SimHub.Tests.RenbeLiaGTR2IW
{
    /// <summary>
    /// The test stands in for the GTR2 shared memory map plugin: it publishes the three named blocks
    /// and reads them back through the reader GTR2IWManager (and its per-game managers) uses.
    /// </summary>
    public class GTR2SharedMemoryReaderTests
    {
        /// <summary>
        /// Creates the named block at exactly the struct's marshalled size and fills it. The caller
        /// owns the map and must dispose it, because CreateNew fails while a map of that name still
        /// exists.
        /// </summary>
        private static MemoryMappedFile Publish<T>(string name, T value) where T : struct
        {
            var map = MemoryMappedFile.CreateNew(name, Marshal.SizeOf(typeof(T)));
            Write(map, value);
            return map;
        }

        private static void Write<T>(MemoryMappedFile map, T value) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            // Pinned, so the marshaller writes through a fixed address into the managed array.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // false: the fresh array holds no earlier structure whose fields would need
                // freeing.
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            using (var view = map.CreateViewStream())
            {
                view.Write(bytes, 0, bytes.Length);
            }
        }

        [Fact]
        public void ReadsThePluginBlocksAndRefusesATornWrite()
        {
            var telemetry = SharedMemoryHelper.CreateZeroInitialized<GTR2Telemetry>();
            // Equal begin and end versions mark a finished update.
            telemetry.mVersionUpdateBegin = telemetry.mVersionUpdateEnd = 5;
            telemetry.mPlayerTelemetry.mWheel[3].mGripFract = 0.75;
            var scoring = SharedMemoryHelper.CreateZeroInitialized<GTR2Scoring>();
            scoring.mVersionUpdateBegin = scoring.mVersionUpdateEnd = 9;
            scoring.mScoringInfo.mLapDist = 4100;
            scoring.mScoringInfo.mNumVehicles = 2;
            scoring.mVehicles[1].mIsPlayer = 1;
            // 1025 of the 4100 lap length is a quarter lap.
            scoring.mVehicles[1].mLapDist = 1025;
            var name = Encoding.UTF8.GetBytes("Bob");
            // The rest of the fixed name array stays zero, hence the TrimEnd on read-back.
            Array.Copy(name, scoring.mVehicles[1].mDriverName, name.Length);
            var extended = SharedMemoryHelper.CreateZeroInitialized<GTR2Extended>();
            extended.mExtendedVehicleScoring[1].mFuelCapacityLiters = 100;

            using (Publish(GTR2Constants.MM_TELEMETRY_FILE_NAME, telemetry))
            using (var scoringMap = Publish(GTR2Constants.MM_SCORING_FILE_NAME, scoring))
            using (Publish(GTR2Constants.MM_EXTENDED_FILE_NAME, extended))
            using (var reader = new GTR2SharedMemoryReader())
            {
                var data = (GTR2SharedMemoryReader.GTR2StructWrapper)reader.ReadGameData(false);
                Assert.Equal(0.75, data.telemetry.mPlayerTelemetry.mWheel[3].mGripFract);
                Assert.Equal(4100, data.scoring.mScoringInfo.mLapDist);
                Assert.Equal(1, data.scoring.mVehicles[1].mIsPlayer);
                Assert.Equal(1025, data.scoring.mVehicles[1].mLapDist);
                Assert.Equal("Bob", Encoding.UTF8.GetString(data.scoring.mVehicles[1].mDriverName).TrimEnd('\0'));
                Assert.Equal(100, data.extended.mExtendedVehicleScoring[1].mFuelCapacityLiters);

                // Begin 10 against end 9 looks like a write still in progress. The reader must
                // throw rather than hand back mixed data.
                scoring.mVersionUpdateBegin = 10;
                Write(scoringMap, scoring);
                Assert.Throws<GameDataCorruptionException>(() => reader.ReadGameData(false));
            }
        }
    }
}
