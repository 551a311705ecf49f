using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GameReaderCommon;
using PCarsSharedMemory;
using PCarsSharedMemory.PC2.Models;
using PCarsSharedMemory.PC2.Reader;
using Xunit;

namespace SimHub.Tests.PCarsSharedMemory
{
    public class PCars2SharedMemoryTests
    {
        /// <summary>
        /// The test stands in for Project CARS 2: it publishes "$pcars2$" and reads it through the
        /// reader PCars2Manager starts.
        /// </summary>
        [Fact]
        public void SharedMemoryBlockIsReadAsTheGameLaysItOut()
        {
            // Fields are set by index below, so the block has to start with its arrays already
            // sized.
            var raw = SharedMemoryHelper.CreateZeroInitialized<PCars2APIStruct>();
            raw.mSequenceNumber = 8;
            raw.mGameState = 2;
            raw.mViewedParticipantIndex = 1;
            raw.mNumParticipants = 2;
            Encoding.UTF8.GetBytes("Kim").CopyTo(raw.mParticipantData[1].mName, 0);
            raw.mParticipantData[1].mRacePosition = 3;
            raw.mParticipantData[1].mWorldPosition[2] = 12.5f;
            raw.mCarName = "Formula Rookie";
            raw.mCarNames[1].value = "Ginetta G40";
            raw.mTrackLength = 4300;
            raw.mRPM = 7000;
            // Gear -1 must read back as "R".
            raw.mGear = -1;
            raw.mTyreWear[3] = 0.25f;
            raw.mTyreCompound[0].value = "Soft Slick";
            raw.mSpeeds[1] = 33;

            // StructureToPtr needs a fixed address, so the buffer is pinned only for the copy. The
            // buffer is new, so there is nothing old to free.
            var bytes = new byte[Marshal.SizeOf(typeof(PCars2APIStruct))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(raw, handle.AddrOfPinnedObject(), false);
            handle.Free();

            // The map is created before the reader so the name exists when the reader starts. The
            // reader is disposed before the map.
            using (var map = MemoryMappedFile.CreateNew(PCars2Reader.MapName, bytes.Length))
            using (var reader = new PCars2Reader())
            {
                using (var view = map.CreateViewStream())
                {
                    // The whole block is written before Start, so the first read sees every field.
                    view.Write(bytes, 0, bytes.Length);
                }
                reader.Start();
                var watch = Stopwatch.StartNew();
                // Waits for up to 5 seconds. If the reader never starts, the data asserts below
                // fail.
                while (!reader.IsRunning && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(50);
                }

                var data = reader.GetData();
                Assert.Equal(2u, data.mGameState);
                var player = data.mParticipantData[data.mViewedParticipantIndex];
                Assert.Equal("Kim", player.GetName());
                Assert.Equal(3u, player.mRacePosition);
                Assert.Equal(12.5f, player.mWorldPosition[2]);
                Assert.Equal("Formula Rookie", data.mCarName);
                Assert.Equal("Ginetta G40", data.mCarNames[1].value);
                Assert.Equal(4300, data.mTrackLength);
                Assert.Equal(7000, data.mRPM);
                Assert.Equal("R", global::PCarsSharedMemory.PC2.PCars2Manager.GetGear(data.mGear));
                Assert.Equal(0.25f, data.mTyreWear[3]);
                Assert.Equal("Soft Slick", data.mTyreCompound[0].value);
                Assert.Equal(33, data.mSpeeds[1]);
            }
        }
    }
}
