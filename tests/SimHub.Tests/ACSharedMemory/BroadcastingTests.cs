using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ksBroadcastingNetwork;
using ksBroadcastingNetwork.Structs;
using Xunit;

namespace SimHub.Tests.ACSharedMemory
{
    // Loopback tests run one after another, so that their waits do not hold several threads.
    [Collection("Loopback")]
    public class BroadcastingTests
    {
        private static void Str(BinaryWriter w, string s)
        {
            var b = Encoding.UTF8.GetBytes(s);
            w.Write((ushort)b.Length);
            w.Write(b);
        }

        private static void Lap(BinaryWriter w, int laptime, params int[] splits)
        {
            w.Write(laptime); w.Write((ushort)3); w.Write((ushort)0);
            w.Write((byte)splits.Length);
            foreach (var s in splits) w.Write(s);
            w.Write((byte)0); w.Write((byte)1); w.Write((byte)0); w.Write((byte)0);
        }

        private static byte[] Msg(Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            body(w);
            return ms.ToArray();
        }

        private static byte[] Receive(UdpClient game, ref IPEndPoint from)
        {
            game.Client.ReceiveTimeout = 3000;
            return game.Receive(ref from);
        }

        [Fact]
        public void ClientRegistersThenReportsCarsWithTheirEntry()
        {
            using (var game = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var port = ((IPEndPoint)game.Client.LocalEndPoint).Port;
                using (var client = new ACCUdpRemoteClient("127.0.0.1", port, "SimHub", "asd", "", 16))
                {
                    var states = new List<bool>();
                    TrackData track = null;
                    RealtimeCarUpdate car = null;
                    RealtimeUpdate realtime = null;
                    IReadOnlyList<CarInfo> entries = null;
                    client.MessageHandler.OnConnectionStateChanged += (id, ok, ro, err) => states.Add(ok);
                    client.MessageHandler.OnTrackDataUpdate += (s, t) => track = t;
                    client.MessageHandler.OnRealtimeCarUpdate += (s, c) => car = c;
                    client.MessageHandler.OnRealtimeUpdate += (s, r) => realtime = r;
                    client.MessageHandler.OnEntrylistUpdate += (s, c, all) => entries = all;

                    // Not live: no registration.
                    client.AutoConnect();
                    client.SetStatus(true);
                    client.AutoConnect();

                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var register = new BinaryReader(new MemoryStream(Receive(game, ref from)));
                    Assert.Equal((byte)OutboundMessageTypes.REGISTER_COMMAND_APPLICATION, register.ReadByte());
                    Assert.Equal(4, register.ReadByte());
                    Assert.Equal("SimHub", BroadcastingNetworkProtocol.ReadString(register));
                    Assert.Equal("asd", BroadcastingNetworkProtocol.ReadString(register));
                    Assert.Equal(16, register.ReadInt32());

                    void Reply(byte[] m) => game.Send(m, m.Length, from);
                    Reply(Msg(w => { w.Write((byte)1); w.Write(12); w.Write((byte)1); w.Write((byte)1); Str(w, ""); }));

                    // After registering the client asks for the entry list and the track.
                    var asked = new[] { Receive(game, ref from), Receive(game, ref from) }.Select(m => m[0]).OrderBy(b => b).ToArray();
                    Assert.Equal(new[] { (byte)OutboundMessageTypes.REQUEST_ENTRY_LIST, (byte)OutboundMessageTypes.REQUEST_TRACK_DATA }, asked);
                    Assert.True(client.IsConnected);

                    Reply(Msg(w => { w.Write((byte)4); w.Write(12); w.Write((ushort)1); w.Write((ushort)3); }));
                    Reply(Msg(w =>
                    {
                        w.Write((byte)6); w.Write((ushort)3); w.Write((byte)20); Str(w, "Team"); w.Write(46);
                        w.Write((byte)0); w.Write((byte)0); w.Write((ushort)1); w.Write((byte)1);
                        Str(w, "Ada"); Str(w, "Lovelace"); Str(w, "LOV"); w.Write((byte)3); w.Write((ushort)1);
                    }));
                    Reply(Msg(w => { w.Write((byte)5); w.Write(12); Str(w, "spa"); w.Write(9); w.Write(7004); w.Write((byte)0); w.Write((byte)0); }));
                    Reply(Msg(w =>
                    {
                        w.Write((byte)2); w.Write((ushort)1); w.Write((ushort)2); w.Write((byte)RaceSessionType.Race); w.Write((byte)SessionPhase.Session);
                        w.Write(60000f); w.Write(1200000f); w.Write(3); Str(w, "set"); Str(w, "cam"); Str(w, "hud"); w.Write((byte)0);
                        w.Write(43200000f); w.Write((byte)22); w.Write((byte)31); w.Write((byte)2); w.Write((byte)0); w.Write((byte)0);
                        Lap(w, int.MaxValue);
                    }));
                    Reply(Msg(w =>
                    {
                        w.Write((byte)3); w.Write((ushort)3); w.Write((ushort)0); w.Write((byte)1); w.Write((byte)5);
                        w.Write(1f); w.Write(2f); w.Write(0.5f); w.Write((byte)CarLocationEnum.Pitlane); w.Write((ushort)180);
                        w.Write((ushort)4); w.Write((ushort)4); w.Write((ushort)100); w.Write(0.25f); w.Write((ushort)6); w.Write(-120);
                        Lap(w, 138500, 40000, 50000, 48500);
                        Lap(w, 140000, 41000, int.MaxValue);
                        Lap(w, 20000);
                    }));

                    Assert.True(SimHub.Tests.LFSReader.Loopback.WaitFor(() => car != null && track != null && realtime != null));
                    Assert.Equal("spa", track.TrackName);
                    Assert.Equal(7004f, track.TrackMeters);
                    Assert.Equal(RaceSessionType.Race, realtime.SessionType);
                    Assert.Equal(TimeSpan.FromMilliseconds(1200000), realtime.RemainingTime);
                    Assert.Equal(31, realtime.TrackTemp);
                    Assert.Null(realtime.BestSessionLap.LaptimeMS);
                    Assert.Equal(3, car.CarIndex);
                    Assert.Equal(3, car.Gear);
                    Assert.Equal(CarLocationEnum.Pitlane, car.CarLocation);
                    Assert.Equal(180, car.Kmh);
                    Assert.Equal(0.25f, car.SplinePosition);
                    Assert.Equal(6, car.Laps);
                    Assert.Equal(138500, car.BestSessionLap.LaptimeMS);
                    Assert.Equal(new int?[] { 41000, null, null }, car.LastLap.Splits);
                    Assert.Equal("Ada", car.CarEntry.Drivers[car.DriverIndex].FirstName);
                    Assert.Equal(46, car.CarEntry.RaceNumber);
                    Assert.Single(entries);
                    Assert.True((DateTime.UtcNow - client.LastDataReceived).TotalSeconds < 5);
                    Assert.Equal(new[] { true }, states);
                }
            }
        }
    }
}
