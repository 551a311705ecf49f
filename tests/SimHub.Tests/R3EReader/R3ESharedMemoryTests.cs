using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using GameReaderCommon;
using R3E.Data;
using R3EReader;
using R3EVersion2.Data;
using RREReader.QuickType;
using Xunit;

namespace SimHub.Tests.R3EReader
{
    public class R3ESharedMemoryTests
    {
        private static byte[] ToBytes<T>(T value) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }

        /// <summary>
        /// The test stands in for RaceRoom: it publishes "$R3E" and reads it as RREManager does,
        /// the header first to pick the layout.
        /// </summary>
        [Fact]
        public void CurrentLayoutIsPickedByTheHeaderAndRead()
        {
            // Fields are set by index below, so the block has to start with its arrays already
            // sized.
            var shared = SharedMemoryHelper.CreateZeroInitialized<Shared>();
            shared.VersionMajor = 3;
            shared.VersionMinor = 12;
            shared.LayoutLength = 4200;
            shared.Gear = 4;
            shared.EngineRps = 600;
            shared.Player.ThirdSpringSuspensionVelocityFront = -1;
            shared.Player.SuspensionVelocity.RearRight = 0.25;
            shared.TireTemp.RearLeft.CurrentTemp.Center = 88;
            shared.TireOnMtrl.FrontLeft = 5;
            shared.NumCars = 2;
            shared.DriverData[1].Place = 1;
            shared.DriverData[1].DriverInfo.SlotId = 7;
            var bytes = ToBytes(shared);

            // The map is sized to the current layout, and both readers open the same name.
            using (var map = MemoryMappedFile.CreateNew("$R3E", bytes.Length))
            using (var header = new SharedMemoryReader<SharedHeader>("$R3E", false))
            using (var reader = new SharedMemoryReader<Shared>("$R3E", false))
            {
                using (var view = map.CreateViewStream())
                {
                    view.Write(bytes, 0, bytes.Length);
                }
                var connects = 0;
                // Counts initial connects, to check that the event fires once.
                header.OnInitialConnect += (s, e) => connects++;

                Assert.True(header.TryOpenDebounced());
                // A second open of an already open reader must not raise the event again.
                Assert.True(header.TryOpenDebounced());
                Assert.Equal(1, connects);
                Assert.Equal(3, header.ReadFast().VersionMajor);
                Assert.True(reader.TryOpenDebounced());
                var data = reader.ReadFast();
                Assert.Equal(4200, data.LayoutLength);
                Assert.Equal("4", RREManager.GetGear(data.Gear));
                // 600 rps * 60 / (2 * pi) = 5729.6, rounded to 5730.
                Assert.Equal(5730, Math.Round(R3E.Utilities.RpsToRpm(data.EngineRps)));
                Assert.Equal(-1, data.Player.ThirdSpringSuspensionVelocityFront);
                Assert.Equal(0.25, data.Player.SuspensionVelocity.RearRight);
                Assert.Equal(88, data.TireTemp.RearLeft.CurrentTemp.Center);
                Assert.Equal(5, data.TireOnMtrl.FrontLeft);
                Assert.Equal(7, data.DriverData[1].DriverInfo.SlotId);
            }
        }

        [Fact]
        public void LegacyFrameIsConvertedToTheCurrentLayout()
        {
            var legacy = SharedMemoryHelper.CreateZeroInitialized<LegacyShared>();
            legacy.VersionMajor = 2;
            legacy.LayoutLength = 3000;
            legacy.Player.SuspensionVelocity.FrontLeft = 0.5;
            legacy.Player.LocalAngularVelocity.Y = 1.5;
            legacy.Flags.Blue = 1;
            legacy.FuelLeft = 42;
            legacy.DriverData[0].Place = 2;
            // Array.Resize makes a new array, so it has to be assigned back. The converter gets
            // NumCars 3 from its length.
            var drivers = legacy.DriverData;
            Array.Resize(ref drivers, 3);
            legacy.DriverData = drivers;

            var shared = R3ELegacyConverter.Convert(legacy);

            Assert.Equal(3000, shared.LayoutLength);
            Assert.Equal(0.5, shared.Player.SuspensionVelocity.FrontLeft);
            Assert.Equal(1.5, shared.Player.LocalAngularVelocity.Y);
            // The converted frame carries -1 for both third-spring velocities.
            Assert.Equal(-1, shared.Player.ThirdSpringSuspensionVelocityFront);
            Assert.Equal(-1, shared.Player.ThirdSpringSuspensionVelocityRear);
            Assert.Equal(1, shared.Flags.Blue);
            Assert.Equal(42, shared.FuelLeft);
            Assert.Equal(3, shared.NumCars);
            Assert.Equal(2, shared.DriverData[0].Place);
        }
    }
}
