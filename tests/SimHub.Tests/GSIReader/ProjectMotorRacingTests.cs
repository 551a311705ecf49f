using System.IO;
using System.Text;
using GSIReader.ProjectMotorRacing;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    /// <summary>
    /// The game stands in as the packets it sends: type byte, version, then the fields in order.
    /// </summary>
    public class ProjectMotorRacingTests
    {
        /// <summary>
        /// Strings are one length byte followed by UTF-8 bytes, so at most 255 bytes.
        /// </summary>
        private static void Text(BinaryWriter w, string s)
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            w.Write((byte)bytes.Length);
            w.Write(bytes);
        }

        /// <summary>
        /// Packet type 1, version 1. The sector times follow as a count byte and then one float
        /// each.
        /// </summary>
        private static byte[] RaceState(uint vehicle, bool player, int lap, float lapTime, float bestLap, params float[] sectors)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write((byte)1); w.Write((ushort)1);
                w.Write(vehicle);
                w.Write((byte)(player ? 1 : 0));
                Text(w, "Driver " + vehicle);
                Text(w, "Car " + vehicle);
                Text(w, "GT3");
                w.Write(2);            // position
                w.Write(lap);
                w.Write(lapTime);
                w.Write(bestLap);
                w.Write(0.5f);         // lap progress
                w.Write(1);            // current sector
                w.Write((byte)0);      // in pits
                w.Write(0u);           // flags
                w.Write((byte)sectors.Length);
                foreach (var s in sectors) w.Write(s);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Packet type 2, version 1, with the groups in the order the reader parses them. Any shift
        /// in a field count misaligns everything after it.
        /// </summary>
        private static byte[] Telemetry(uint vehicle, float rpm)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write((byte)2); w.Write((ushort)1);
                w.Write(vehicle);
                w.Write((byte)1);                                 // general: abs active
                w.Write(0.8f); w.Write(0f); w.Write(0f); w.Write(0f); w.Write(3); // input, gear 3
                w.Write(0f); w.Write(0f); w.Write(0.56f);         // setup
                w.Write(9000f); w.Write(0f); w.Write(100f); w.Write((byte)6); // constant
                w.Write(rpm); w.Write(400f); w.Write(0f); w.Write(50f);       // drivetrain
                w.Write((byte)1); w.Write((byte)0); w.Write((byte)0);
                w.Write((byte)1); w.Write(8500f);                 // one gear
                // 16 floats: 3 + 4 + 3 + 3 + 3.
                for (int i = 0; i < 3 + 4 + 3 + 3 + 3; i++) w.Write(0f); // chassis vectors
                w.Write(40f); w.Write(41f);                       // forward, overall speed
                // Zero wheels ends the packet.
                w.Write((byte)0);                                 // no wheels
                return ms.ToArray();
            }
        }

        [Fact]
        public void NewLapKeepsThePreviousLapAndThePlayersTelemetryFollows()
        {
            using (var reader = new ProjectMotorRacingReader(GameLink.FreeUdpPort()))
            {
                reader.Convert(RaceState(7, true, 3, 95.5f, 0f, 30f, 31f, 34.5f));
                // Vehicle 9 is not the player. Its telemetry is kept among the participants but
                // must not become the player's.
                reader.Convert(Telemetry(9, 1000));
                reader.Convert(Telemetry(7, 6500));
                // Lap 4 starts with zeroed sectors. Lap 3's sectors (30 + 31 + 34.5 = 95.5) must
                // be kept as the last and best lap.
                var data = reader.Convert(RaceState(7, true, 4, 0.2f, 95.5f, 0f, 0f, 0f));

                Assert.Equal("Car 7", data.PlayerRaceState.m_vehicleName);
                Assert.Equal(4, data.PlayerRaceState.m_currentLap);
                Assert.Equal(95.5f, data.PlayerRaceStateExtra.LastLapTime);
                Assert.Equal(new[] { 30f, 31f, 34.5f }, data.PlayerRaceStateExtra.LastLapSectorTimes);
                Assert.Equal(new[] { 30f, 31f, 34.5f }, data.PlayerRaceStateExtra.BestLapSectorTimes);
                Assert.Equal(6500f, data.PlayerTelemetry.m_drivetrain.m_engineRPM);
                Assert.Equal(8500f, data.PlayerTelemetry.m_drivetrain.m_gear[0].m_upshiftRPM);
                // One telemetry entry each for vehicles 9 and 7.
                Assert.Equal(2, data.ParticipantsVehicleTelemetry.Count);
            }
        }
    }
}
