using System;
using System.IO.MemoryMappedFiles;
using F4SharedMem;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    /// <summary>
    /// The simulator's exporter stands in as named memory areas written the way it lays them out.
    /// </summary>
    public class FalconSharedMemoryTests
    {
        /// <summary>
        /// Creates a 4096-byte named area and closes the view before returning. The caller owns the
        /// returned file, and disposing it removes the area.
        /// </summary>
        private static MemoryMappedFile Area(string name, Action<MemoryMappedViewAccessor> write)
        {
            var file = MemoryMappedFile.CreateNew(name, 4096);
            using (var view = file.CreateViewAccessor())
            {
                write(view);
            }
            return file;
        }

        [Fact]
        public void FrameJoinsAttitudeAircraftAndFlightState()
        {
            // Pitch, roll and yaw are expected as floats at 36, 40 and 44 of the primary area.
            using (var primary = Area(Reader.PrimaryAreaName, v =>
            {
                v.Write(36, 0.1f);  // pitch
                v.Write(40, -0.2f); // roll
                v.Write(44, 1.5f);  // yaw
            }))
            using (var secondary = Area(Reader.SecondaryAreaName, v => v.Write(20, (short)7)))
            using (var vibe = Area(Reader.IntellivibeAreaName, v =>
            {
                // Bullets fired is an int at 8. Ejecting and paused are single bytes at 18 and 20.
                v.Write(8, 120);       // bullets fired
                v.Write(18, (byte)1);  // ejecting
                v.Write(20, (byte)1);  // paused
            }))
            using (var reader = new Reader())
            {
                var frame = reader.GetCurrentData();

                Assert.NotNull(frame);
                Assert.Equal(0.1f, frame.pitch);
                Assert.Equal(-0.2f, frame.roll);
                Assert.Equal(1.5f, frame.yaw);
                Assert.Equal(7, frame.vehicleACD);
                Assert.Equal(120, frame.IntellivibeData.BulletsFired);
                Assert.True(frame.IntellivibeData.IsEjecting);
                Assert.True(frame.IntellivibeData.IsPaused);
                Assert.False(frame.IntellivibeData.IsEndFlight);
            }
        }

        [Fact]
        public void NoFrameWhileTheSimulatorIsNotRunning()
        {
            // Only the secondary area exists here. Without the primary area the reader must return
            // no frame.
            using (var secondary = Area(Reader.SecondaryAreaName, v => v.Write(20, (short)7)))
            using (var reader = new Reader())
            {
                Assert.Null(reader.GetCurrentData());
            }
        }
    }
}
