using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using GSIReader.HydroSim;
using HydroSim.IPC;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    /// <summary>
    /// The game stands in as its nine named shared memory blocks.
    /// </summary>
    public class HydroSimTests
    {
        /// <summary>
        /// Sizes the named block to exactly the packed struct and writes it from offset 0. The
        /// caller disposes it to remove the block.
        /// </summary>
        private static MemoryMappedFile Block<T>(string name, T value) where T : struct
        {
            var bytes = GameLink.Pack(value);
            var file = MemoryMappedFile.CreateNew(name, bytes.Length);
            using (var view = file.CreateViewAccessor())
            {
                view.WriteArray(0, bytes, 0, bytes.Length);
            }
            return file;
        }

        [Fact]
        public void ReadAllTakesTheLocalDriverAndHidesThePasswords()
        {
            var telemetry = new TelemetryIPCMessage();
            telemetry.Initialize();
            telemetry.rpm = 6100;
            telemetry.speed = 25;

            // The fixed-size arrays are allocated at their declared maximum so the packed layout
            // has its full length.
            var timing = new TimingIPCMessage { driverCount = 2, drivers = new DriverIPC[TimingIPCMessage.MaxDrivers] };
            timing.drivers[0] = new DriverIPC { name = "Rival", position = 1 };
            // The local player is at index 1, not 0, and at position 2. The reader has to pick the
            // driver by isLocalPlayer, not by order or position 1.
            timing.drivers[1] = new DriverIPC { name = "Me", position = 2, isLocalPlayer = true, currentSector = 3 };

            // The passwords are non-empty so that ReadAll blanking them is observable.
            var settings = new ServerSettingsIPCMessage { password = "race", adminPassword = "admin", refereePassword = "ref" };

            // All nine blocks exist before the reader tries to open them.
            var blocks = new List<IDisposable>
            {
                Block(@"Local\HydroSim", new HydroSimIPCMessage()),
                Block(@"Local\HydroSimTelemetry", telemetry),
                Block(@"Local\HydroSimSession", new SessionIPCMessage { time = 12.5f, currentSession = 2, totalLaps = 5 }),
                Block(@"Local\HydroSimTiming", timing),
                Block(@"Local\HydroSimSpectators", new SpectatorsIPCMessage { spectators = new SpectatorIPC[SpectatorsIPCMessage.MaxSpectators] }),
                Block(@"Local\HydroSimCourseInfo", new CourseInfoIPCMessage { courseName = "Lake", layout = "A", sectors = new CourseSectorIPC[CourseInfoIPCMessage.MaxSectors] }),
                Block(@"Local\HydroSimBuoys", new BuoysIPCMessage()),
                Block(@"Local\HydroSimServerSettings", settings),
                Block(@"Local\HydroSimChat", new ChatIPCMessage { messages = new ChatMessageIPC[ChatIPCMessage.MaxMessages] }),
            };
            try
            {
                using (var reader = new HsReader())
                {
                    // The blocks are already present, so the debounced open is expected to succeed
                    // on the first call.
                    Assert.True(reader.TryOpenDebounced());

                    var data = reader.ReadAll();

                    Assert.Equal("Me", data.PlayerTiming.name);
                    Assert.Equal(2, data.PlayerTiming.position);
                    Assert.Equal(3, data.PlayerTiming.currentSector);
                    Assert.Equal(6100, data.Telemetry.rpm);
                    Assert.Equal(12.5f, data.Session.time);
                    Assert.Equal("Lake", data.CourseInfo.courseName);
                    Assert.Equal("", data.ServerSettings.password);
                    Assert.Equal("", data.ServerSettings.adminPassword);
                    Assert.Equal("", data.ServerSettings.refereePassword);
                }
            }
            finally
            {
                // The blocks are disposed in finally, so their names are freed even when an
                // assertion fails.
                blocks.ForEach(b => b.Dispose());
            }
        }
    }
}
