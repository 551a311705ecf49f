/*
 * Checks the Live for Speed and BeamNG UDP readers with real datagrams over loopback. Packets are
 * built byte by byte with BinaryWriter in the layout each reader expects. They are sent to a free
 * port from Loopback until the reader shows the data, then read back field by field, from the
 * reader or through LFSData, which joins an OutGauge packet with an optional OutSim one. A
 * subclass of LFSManager sets the manager's new status data by hand, calls its GD_ getters, and
 * feeds InSim packets straight to its non-public dispatch, so lap timing and tyre mapping are
 * tested without the game.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using GameReaderCommon;
using GameReaderCommon.UDP;
using InSimDotNet;
using InSimDotNet.Out;
using InSimDotNet.Packets;
using LFSReader;
using LFSReader.LFS;
using Xunit;

namespace SimHub.Tests.LFSReader
{
    // Loopback tests run one after another, so that their waits do not hold several threads.
    [Collection("Loopback")]
    public class OutGaugeTests
    {
        /// <summary>An OutGauge packet as the game sends it (96 bytes with the ID).</summary>
        internal static byte[] OutGaugePacket(string car, byte gear, float speed, float rpm, DashLightFlags shown, int id)
        {
            // Sizes in order: 12 bytes for time, car, flags, gear and PLID; 28 for the seven gauge
            // floats; 8 for the two light masks; 12 for the pedals; 32 for the displays; 4 for the
            // ID; 96 in all. PadRight does not cut a name longer than 4 characters, so such a name
            // would shift every later field.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(12345u);                                  // Time (ms)
            w.Write(Encoding.ASCII.GetBytes(car.PadRight(4, '\0')));
            w.Write((ushort)16384);                         // Flags: KM
            w.Write(gear);
            w.Write((byte)7);                                 // PLID
            w.Write(speed); w.Write(rpm); w.Write(0.5f);      // Speed, RPM, Turbo
            w.Write(90f); w.Write(0.25f); w.Write(3f); w.Write(100f); // EngTemp, Fuel, OilPressure, OilTemp
            w.Write((uint)DashLightFlags.ABS);                // DashLights
            w.Write((uint)shown);                             // ShowLights
            w.Write(0.75f); w.Write(0.1f); w.Write(0f);       // Throttle, Brake, Clutch
            w.Write(new byte[16]); w.Write(new byte[16]);     // Display1, Display2
            w.Write(id);
            return ms.ToArray();
        }

        [Fact]
        public void OutGaugeDatagramBecomesLatestData()
        {
            var port = Loopback.FreeUdpPort();
            using (var reader = new OutGaugeDataReader(port))
            {
                var packet = OutGaugePacket("XRT", 3, 27.5f, 6500f, DashLightFlags.SIGNAL_L | DashLightFlags.PITSPEED, 42);
                // Datagrams can be lost and the reader may not be listening yet, so the packet is
                // resent until LatestData is set.
                Assert.True(Loopback.SendUntil(port, packet, () => reader.LatestData != null));

                // A packet cut short is dropped and counts as the game gone.
                Loopback.Send(port, new byte[40]);
                // The short packet stops the reader, but LatestData still holds the last full
                // packet, which the checks below read.
                Assert.True(Loopback.WaitFor(() => !reader.IsRunning));

                // No OutSim packet is given, so every value here comes from the OutGauge packet.
                var d = new LFSData(reader.LatestData, null);
                Assert.Equal("XRT", d.Car);
                Assert.Equal(3, d.Gear);
                Assert.Equal(27.5f, d.Speed);
                Assert.Equal(6500f, d.RPM);
                Assert.Equal(0.75f, d.Throttle);
                Assert.Equal(TimeSpan.FromMilliseconds(12345), d.Time);
                Assert.True(d.ShowLights.HasFlag(DashLightFlags.SIGNAL_L));
                Assert.True(d.ShowLights.HasFlag(DashLightFlags.PITSPEED));
                Assert.False(d.ShowLights.HasFlag(DashLightFlags.SIGNAL_R));
                Assert.True(d.DashLights.HasFlag(DashLightFlags.ABS));
                Assert.Equal(42, d.ID);
            }
        }

        [Fact]
        public void OutSimPack2WithAllOptionsIsReadAsLFSManagerListensForIt()
        {
            // "OutSim Opts 1ff": header, ID, time, main, inputs, drive, distance, 4 wheels, extra.
            Assert.Equal(280, Marshal.SizeOf(typeof(OutSimPack2)));

            // Layout with all options, 280 bytes: 12 for header, ID and time; 60 for angular
            // velocity, heading, pitch, roll, acceleration, velocity and position; 20 for five
            // input floats; 12 for drive; 8 for the two distances; 40 for each of the 4 wheels; 8
            // extra.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("LFST"));
            w.Write(9);                                       // ID
            w.Write(5000u);                                   // Time
            w.Write(0.1f); w.Write(0.2f); w.Write(0.3f);      // AngVel
            w.Write(1.5f); w.Write(0.05f); w.Write(-0.02f);   // Heading, Pitch, Roll
            w.Write(1f); w.Write(2f); w.Write(-9.8f);         // Accel
            w.Write(10f); w.Write(20f); w.Write(0f);          // Vel
            w.Write(65536 * 2); w.Write(-65536); w.Write(0);  // Pos
            w.Write(0.8f); w.Write(0f); w.Write(0f); w.Write(0f); w.Write(0.4f); // inputs, Handbrake last
            w.Write(new byte[4]); w.Write(300f); w.Write(400f); // drive
            w.Write(123f); w.Write(1234.5f);                  // CurrentLapDist, IndexedDistance
            for (var i = 0; i < 4; i++)
            {
                w.Write(0.01f * (i + 1));                     // SuspDeflect
                w.Write(new byte[24]);                        // Steer .. LeanRelToRoad
                // The first of these four bytes is read back as AirTemp, 60 + i, so wheel 2 gives
                // 62; the slip ratio below is 0.1 × (i + 1), so wheel 3 gives 0.4.
                w.Write((byte)(60 + i)); w.Write((byte)0); w.Write((byte)1); w.Write((byte)0);
                w.Write(0.1f * (i + 1)); w.Write(0f);         // SlipRatio, TanSlipAngle
            }
            w.Write(0f); w.Write(0f);
            var packet = ms.ToArray();
            Assert.Equal(280, packet.Length);

            var port = Loopback.FreeUdpPort();
            using (var reader = new BinaryUDPReader<OutSimPack2>(port))
            {
                // LatestData is read without a null check, so the wait is on the ID written above,
                // 9.
                Assert.True(Loopback.SendUntil(port, packet, () => reader.LatestData.ID == 9));
                var outsim = reader.LatestData;
                Assert.Equal(1234.5f, outsim.IndexedDistance);
                Assert.Equal(0.4f, outsim.OSInputs.Handbrake);
                Assert.Equal(62, outsim.OSWheels[2].AirTemp);
                Assert.Equal(0.4f, outsim.OSWheels[3].SlipRatio, 5);

                // Joined with an OutGauge packet whose ID is 1, Heading, Accel, Pos and ID come
                // from the OutSim packet, so ID reads 9 and Pos.X is the integer written, 131072,
                // unscaled.
                var d = new LFSData(new OutGaugeEventArgs(OutGaugePacket("FBM", 1, 0, 0, 0, 1)), outsim);
                Assert.Equal(1.5f, d.Heading);
                Assert.Equal(-9.8f, d.Accel.Z);
                Assert.Equal(65536 * 2, d.Pos.X);
                Assert.Equal(9, d.ID);
            }
        }

        /// <summary>
        /// Each helper sets data.GameNewData before it calls a GD_ getter, which reads the raw data
        /// from there.
        /// </summary>
        private class Lfs : LFSManager
        {
            /// <summary>Hands an InSim packet (without its size byte) to the manager's handlers.</summary>
            public void Receive(byte[] body) => typeof(InSim).GetMethod("Dispatch", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(typeof(LFSManager).GetField("insim", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this), new object[] { body });

            public double FrontLeftTyre(LFSData raw)
            {
                data.GameNewData = new StatusData<LFSData>(GameUnitSettings) { Raw = raw };
                return GD_TyreTemperatureFrontLeft();
            }

            public TimeSpan LapTime()
            {
                // A fresh OutGauge packet is placed in the reader so that GetNewRawData has data
                // to build from without a running game.
                datareader.LatestData = new OutGaugeEventArgs(OutGaugePacket("XRT", 3, 0, 0, 0, 1));
                data.GameNewData = new StatusData<LFSData>(GameUnitSettings) { Raw = GetNewRawData() };
                return GD_CurrentLapTime();
            }
        }

        // OutSim sends the wheels rear left, rear right, front left, front right, as the feedback
        // data reads them.
        [Fact]
        public void FrontTyreTemperatureIsReadFromAFrontWheel()
        {
            // Air temperatures run 60 to 63 by wheel index; the front left wheel is index 2, so 62
            // is expected.
            var outsim = new OutSimPack2 { OSWheels = new OutSimWheel[4] };
            for (var i = 0; i < 4; i++)
                outsim.OSWheels[i].AirTemp = (byte)(60 + i);
            var raw = new LFSData(new OutGaugeEventArgs(OutGaugePacket("XRT", 3, 0, 0, 0, 1)), outsim);

            Assert.Equal(62, new Lfs().FrontLeftTyre(raw));
        }

        [Fact]
        public void RestartDropsTheSplitsOfTheLapBefore()
        {
            // The viewed player is set to 7, the same car as the split sent below.
            var manager = new Lfs { UDPPort = Loopback.FreeUdpPort(), LastIsSta = new IS_STA { ViewPLID = 7 } };
            try
            {
                // IS_SPX: split 1 of car 7 at 30 s; then IS_RST.
                manager.Receive(new byte[] { 25, 0, 7, 0x30, 0x75, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0 });
                Assert.InRange(manager.LapTime(), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(31));
                // The restart body is its type byte followed by 26 zero bytes.
                var restart = new byte[27];
                restart[0] = 17;
                manager.Receive(restart);

                // After the restart the split at 30 s no longer counts, so the lap time falls back
                // under 1 s.
                Assert.True(manager.LapTime() < TimeSpan.FromSeconds(1));
            }
            finally
            {
                // Exit runs in finally, so the manager is shut down even when an assertion fails.
                manager.Exit();
            }
        }

        [Fact]
        public void BeamNGSendsMotionSimAndOutGaugeToOnePort()
        {
            // Motion packet: the magic, then 21 floats that each hold their own index, so each
            // value shows which slot a field was read from: velX 3, accZ 8, yawPos 14.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("BNG1"));
            for (var i = 0; i < 21; i++)
                w.Write((float)i);                            // pos, vel, acc, up, rot, rot vel, rot acc
            var motion = ms.ToArray();

            var port = Loopback.FreeUdpPort();
            using (var reader = new OutGaugeDataReaderBeamNG(port))
            {
                Assert.True(Loopback.SendUntil(port, motion, () => reader.LastMotionSim.HasValue));
                // A motion packet alone leaves LatestData null; the OutGauge data is kept apart
                // from it.
                Assert.Null(reader.LatestData);
                var m = reader.LastMotionSim.Value;
                Assert.Equal(3f, m.velX);
                Assert.Equal(8f, m.accZ);
                Assert.Equal(14f, m.yawPos);

                var gauge = OutGaugePacket("beam", 2, 12f, 2000f, DashLightFlags.HAZARDS, 0);
                // The OutGauge packet on the same port sets LatestData and keeps the last motion
                // data (yawPos is still 14). HAZARDS in the shown lights reads as SIGNAL_ANY.
                Assert.True(Loopback.SendUntil(port, gauge, () => reader.LatestData != null));
                Assert.Equal("beam", reader.LatestData.Car);
                Assert.True(reader.LatestData.ShowLights.HasFlag(DashLightFlags.SIGNAL_ANY));
                Assert.Equal(14f, reader.LastMotionSim.Value.yawPos);
            }
        }

        [Fact]
        public void ExtraTelemetryWithoutTheMagicIsRefused()
        {
            var size = Marshal.SizeOf(typeof(BeamNgManagerExtraTelemetry));
            // Builds a packet by marshalling the struct into a pinned byte array of its native
            // size; text fields are padded with zeros to their field lengths.
            byte[] Packet(string magic, int check, float rpm)
            {
                var t = new BeamNgManagerExtraTelemetry
                {
                    magic = Encoding.UTF8.GetBytes(magic.PadRight(8, '\0')),
                    check = check,
                    vehicleName = Encoding.UTF8.GetBytes("etk800".PadRight(64, '\0')),
                    vehicleModel = new byte[64],
                    vehicleConfig = new byte[128],
                    rpm = rpm,
                };
                var bytes = new byte[size];
                var h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                Marshal.StructureToPtr(t, h.AddrOfPinnedObject(), false);
                h.Free();
                return bytes;
            }

            var port = Loopback.FreeUdpPort();
            using (var reader = new BinaryUDPReader<BeamNgManagerExtraTelemetry>(port))
            {
                // Accept decides whether a datagram becomes LatestData. IsMagicValid depends on
                // both the magic text and check, as the last packet below shows.
                reader.OnAccept += (object s, ref BeamNgManagerExtraTelemetry data, AcceptEventArgs e) => e.Accept = data.IsMagicValid();
                // Five refused packets go first, so rpm 1000 must never show.
                for (var i = 0; i < 5; i++)
                    Loopback.Send(port, Packet("other", 128, 1000f));
                Assert.True(Loopback.SendUntil(port, Packet("magic", 128, 3000f), () => reader.LatestData.rpm == 3000f));
                Assert.Equal("etk800", reader.LatestData.GetVehicleName());
                // The magic is right but check is 127, so the packet is refused and rpm is still
                // 3000 after 100 ms.
                Loopback.Send(port, Packet("magic", 127, 4000f));
                System.Threading.Thread.Sleep(100);
                Assert.Equal(3000f, reader.LatestData.rpm);
            }
        }
    }
}
