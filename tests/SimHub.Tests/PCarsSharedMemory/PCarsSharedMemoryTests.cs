using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using GameReaderCommon;
using PCarsSharedMemory.Models;
using PCarsSharedMemory.Reader;
using Xunit;

namespace SimHub.Tests.PCarsSharedMemory
{
    public class PCarsSharedMemoryTests
    {
        /// <summary>
        /// The test stands in for Project CARS 1: it publishes "$pcars$" and reads the sample that
        /// PCarsManager gets from its reader.
        /// </summary>
        [Fact]
        public void FirstGameBlockBecomesTheManagersSample()
        {
            // Fields are set by index below, so the block has to start with its arrays already
            // sized.
            var raw = SharedMemoryHelper.CreateZeroInitialized<PCarsSharedMemoryLayout>();
            raw.mGameState = 3;
            raw.mViewedParticipantIndex = 2;
            raw.mParticipantData[2].mName = "Ayrton";
            raw.mParticipantData[2].mIsActive = true;
            raw.mParticipantData[2].mCurrentLapDistance = 900;
            raw.mTrackLocation = "Brands Hatch";
            raw.mTrackLength = 3900;
            raw.mCloudBrightness = 0.5f;
            raw.mTyreTemp[1] = 81;

            var bytes = new byte[Marshal.SizeOf(typeof(PCarsSharedMemoryLayout))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(raw, handle.AddrOfPinnedObject(), false);
            handle.Free();

            // The map exists before the reader starts. The reader is disposed first.
            using (var map = MemoryMappedFile.CreateNew(PCarsReader.MapName, bytes.Length))
            using (var reader = new PCarsReader())
            {
                using (var view = map.CreateViewStream())
                {
                    // Written before Start, so the first sample holds the whole block.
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
                Assert.Equal(3u, data.mGameState);
                Assert.Equal("Ayrton", data.mParticipantData[data.mViewedParticipantIndex].mName);
                Assert.True(data.mParticipantData[2].mIsActive);
                Assert.Equal(900, data.mParticipantData[2].mCurrentLapDistance);
                Assert.Equal("Brands Hatch", data.mTrackLocation);
                Assert.Equal(3900, data.mTrackLength);
                Assert.Equal(0.5f, data.mCloudBrightness);
                Assert.Equal(81, data.mTyreTemp[1]);
                // Only shared memory is fed, so no UDP telemetry is attached.
                Assert.Null(data.LastUDPTelemetry);
            }
        }
    }
}
