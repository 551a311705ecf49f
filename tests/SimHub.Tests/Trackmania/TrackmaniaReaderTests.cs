using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using GameReaderCommon;
using Trackmania;
using Trackmania.MMF;
using Xunit;

namespace SimHub.Tests.Trackmania
{
    [CollectionDefinition(nameof(TrackmaniaReaderTests), DisableParallelization = true)]
    public class TrackmaniaReaderTestsCollection
    {
    }

    /// <summary>
    /// Runs alone: the reader connects from a timer, which runs on the thread pool that parallel tests keep busy.
    /// </summary>
    [Collection(nameof(TrackmaniaReaderTests))]
    public class TrackmaniaReaderTests
    {
        [Fact]
        public void ReaderConnectsToTheGamesBlockAndReadsItsTelemetry()
        {
            // Zero-initialized, so every field the test doesn't set reads back as zero.
            var game = SharedMemoryHelper.CreateZeroInitialized<STelemetry>();
            game.Game.State = EGameState.EState_Running;
            game.Vehicle.SpeedMeter = 42.5f;
            game.Vehicle.EngineRpm = 9000f;
            game.Vehicle.EngineDisplayedGear = 3f;
            game.Object.Velocity = new Vec3 { x = 3f, y = 0f, z = 4f };
            game.Device.Euler = new Vec3 { x = 0.5f, y = -0.25f, z = 0.125f };

            // The struct is marshalled to raw bytes with its unmanaged layout, the same bytes a
            // writer of the block would put there.
            int size = Marshal.SizeOf(typeof(STelemetry));
            var bytes = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the buffer was just allocated and holds no structure
                // to release.
                Marshal.StructureToPtr(game, ptr, false);
                Marshal.Copy(ptr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            // The game publishes its block under this name.
            using (var mmf = MemoryMappedFile.CreateNew("ManiaPlanet_Telemetry", size))
            using (var reader = new TrackmaniaReader())
            {
                // The view is written and disposed before the reader starts, so the telemetry is
                // in place when it connects.
                using (var view = mmf.CreateViewAccessor())
                    view.WriteArray(0, bytes, 0, size);

                Assert.False(reader.IsRunning);
                reader.Start();
                // Waits up to 300 × 20 ms = 6 s for the timer to connect.
                for (int i = 0; i < 300 && !reader.IsRunning; i++) Thread.Sleep(20);
                Assert.True(reader.IsRunning);

                var data = reader.Data();
                Assert.Equal(EGameState.EState_Running, data.Game.State);
                Assert.Equal(42.5f, data.Vehicle.SpeedMeter);
                Assert.Equal(9000f, data.Vehicle.EngineRpm);
                Assert.Equal(3f, data.Vehicle.EngineDisplayedGear);
                // The velocity was (3, 0, 4); z is read back.
                Assert.Equal(4f, data.Object.Velocity.z);
                Assert.Equal(-0.25f, data.Device.Euler.y);
            }
        }
    }
}
