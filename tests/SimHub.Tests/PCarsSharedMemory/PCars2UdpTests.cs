using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GameReaderCommon;
using PCarsSharedMemory.PC2UDP;
using PCarsSharedMemory.PC2UDP.Structs;
using Xunit;

namespace SimHub.Tests.PCarsSharedMemory
{
    public class PCars2UdpTests
    {
        /// <summary>
        /// Lays out the struct as the bytes sent on the wire.
        /// </summary>
        private static byte[] ToBytes<T>(T value) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }

        private static PacketBase Header(EUDPStreamerPacketHandlerType type, byte partialIndex = 1)
        {
            return new PacketBase { mPacketType = type, mPartialPacketIndex = partialIndex, mPartialPacketNumber = 2, mPacketVersion = 2 };
        }

        /// <summary>
        /// The test stands in for the game: it sends its packets to the reader's port on 127.0.0.1
        /// and checks the container the manager reads.
        /// </summary>
        [Fact]
        public void PacketsSentToThePortAreFoldedIntoTheContainer()
        {
            int port;
            // Binding to port 0 gets a free port number. The probe is closed so the reader can
            // bind it.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }

            var telemetry = SharedMemoryHelper.CreateZeroInitialized<sTelemetryData>();
            telemetry.sBase = Header(EUDPStreamerPacketHandlerType.eCarPhysics);
            // The low nibble 0xF reads as gear -1 and the high nibble as 6 gears.
            telemetry.sGearNumGears = 0x6F;
            // The raw byte scales by 255: 255 gives 1f and 51 gives 0.2f.
            telemetry.sBrakeRaw = 255;
            telemetry.sTyreWearRaw[2] = 51;
            telemetry.sRpm = 8200;
            telemetry.sViewedParticipantIndex = 17;

            var names = SharedMemoryHelper.CreateZeroInitialized<sParticipantsData>();
            // With partial index 2, name slot 1 ends up as participant 17.
            names.sBase = Header(EUDPStreamerPacketHandlerType.eParticipants, 2);
            Encoding.UTF8.GetBytes("Lena").CopyTo(names.sName[1].value, 0);

            var vehicles = SharedMemoryHelper.CreateZeroInitialized<sParticipantVehicleNamesData>();
            vehicles.sBase = Header(EUDPStreamerPacketHandlerType.eParticipantVehicleNames);
            // sIndex places this name at participant 17.
            vehicles.sVehicles[0].sIndex = 17;
            Encoding.UTF8.GetBytes("Ligier JS P217").CopyTo(vehicles.sVehicles[0].sName, 0);

            var timings = SharedMemoryHelper.CreateZeroInitialized<sTimingsData>();
            timings.sBase = Header(EUDPStreamerPacketHandlerType.eTimings);
            timings.sNumParticipants = 18;
            timings.sLocalParticipantIndex = 17;
            // The high bit is a flag. The position sits in the low 7 bits, read back with & 0x7F.
            timings.sParticipants[17].sRacePosition = 0x80 | 4;
            timings.sParticipants[17].sPitModeSchedule = 0x12;
            timings.sParticipants[17].sSector = 0x02;

            using (var reader = new PCARS2UdpReader(port))
            using (var game = new UdpClient())
            {
                var target = new IPEndPoint(IPAddress.Loopback, port);
                var watch = Stopwatch.StartNew();
                PC2UDPTelemetryContainer data = null;
                // UDP may drop packets or send them before the reader is listening, so all four
                // are resent every 50 ms until each kind has been folded in or 5 seconds pass.
                while (watch.ElapsedMilliseconds < 5000)
                {
                    foreach (var packet in new[] { ToBytes(telemetry), ToBytes(names), ToBytes(vehicles), ToBytes(timings) })
                    {
                        game.Send(packet, packet.Length, target);
                    }
                    Thread.Sleep(50);
                    data = reader.LatestData?.Clone();
                    // Each condition checks that one packet kind has arrived.
                    if (data?.sTimingsData.sParticipants != null && data.ParticipantVehiclesInfo[17] != null && data.ParticipantsData[17] != null && data.sTelemetryData.sRpm != 0)
                        break;
                }

                Assert.True(reader.IsRunning);
                Assert.Equal(-1, data.sTelemetryData.SelectedGear);
                Assert.Equal(6, data.sTelemetryData.NumGears);
                Assert.Equal(1f, data.sTelemetryData.sBrake);
                Assert.Equal(0.2f, data.sTelemetryData.sTyreWear[2], 3);
                Assert.Equal(8200, data.sTelemetryData.sRpm);
                Assert.Equal("Lena", data.ParticipantsData[17].Name);
                Assert.Equal("Ligier JS P217", data.ParticipantVehiclesInfo[17].Name);
                var player = data.sTimingsData.sParticipants[data.sTimingsData.sLocalParticipantIndex];
                Assert.Equal(4, player.sRacePosition & 0x7F);
                Assert.Equal(EPitMode.InPit, player.PitMode);
                Assert.Equal(2, player.Sector);
            }
        }
    }
}
