using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InSimDotNet;
using InSimDotNet.Packets;
using Xunit;

namespace SimHub.Tests.LFSReader
{
    // Loopback tests run one after another, so that their waits do not hold several threads.
    [Collection("Loopback")]
    public class InSimTests
    {
        private static byte[] Sta(byte viewPlid, string track, byte laps)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)(28 / 4)); w.Write((byte)PacketType.ISP_STA); w.Write((byte)0); w.Write((byte)0);
            w.Write(1f); w.Write((ushort)0); w.Write((byte)0); w.Write(viewPlid);
            w.Write(new byte[] { 1, 1, 0, 1, 0, laps, 0, 0 });
            w.Write(Encoding.ASCII.GetBytes(track.PadRight(6, '\0'))); w.Write((byte)0); w.Write((byte)0);
            return ms.ToArray();
        }

        private static byte[] Lap(byte plid, uint ltimeMs, ushort lapsDone)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)(20 / 4)); w.Write((byte)PacketType.ISP_LAP); w.Write((byte)0); w.Write(plid);
            w.Write(ltimeMs); w.Write(ltimeMs * 3); w.Write(lapsDone); w.Write((ushort)0);
            w.Write(new byte[4]);
            return ms.ToArray();
        }

        private static byte[] Npl(byte plid, string cname)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)(76 / 4)); w.Write((byte)PacketType.ISP_NPL); w.Write((byte)0); w.Write(plid);
            w.Write((byte)0); w.Write((byte)0); w.Write((ushort)0);
            w.Write(Encoding.ASCII.GetBytes("Driver".PadRight(24, '\0')));
            w.Write(new byte[8]);
            w.Write(Encoding.ASCII.GetBytes(cname.PadRight(4, '\0')));
            w.Write(new byte[16 + 4 + 12]);
            return ms.ToArray();
        }

        [Fact]
        public void ClientRegistersAndHandsPacketsToTheirHandlers()
        {
            var game = new TcpListener(IPAddress.Loopback, 0);
            game.Start();
            var port = ((IPEndPoint)game.LocalEndpoint).Port;
            var insim = new InSim();
            IS_STA sta = null;
            IS_LAP lap = null;
            IS_NPL npl = null;
            insim.Bind<IS_STA>((i, p) => sta = p);
            insim.Bind<IS_LAP>((i, p) => lap = p);
            insim.Bind<IS_NPL>((i, p) => npl = p);
            try
            {
                insim.Initialize(new InSimSettings { Host = "127.0.0.1", Port = port, Admin = string.Empty, IName = "SimHub" });
                // The connection waits in the listener's backlog.
                using (var conn = game.AcceptTcpClient())
                {
                    var s = conn.GetStream();
                    s.ReadTimeout = 3000;
                    var isi = new byte[44];
                    var read = 0;
                    while (read < 44)
                        read += s.Read(isi, read, 44 - read);
                    Assert.Equal(11, isi[0]);                     // size / 4
                    Assert.Equal((byte)PacketType.ISP_ISI, isi[1]);
                    Assert.Equal("SimHub", Encoding.ASCII.GetString(isi, 28, 16).TrimEnd('\0'));

                    insim.Send(new IS_TINY { ReqI = 1, SubT = TinyType.NPL });
                    var tiny = new byte[4];
                    read = 0;
                    while (read < 4)
                        read += s.Read(tiny, read, 4 - read);
                    Assert.Equal(new byte[] { 1, (byte)PacketType.ISP_TINY, 1, (byte)TinyType.NPL }, tiny);

                    foreach (var p in new[] { Sta(7, "BL1R", 5), Npl(7, "XRT"), Lap(7, 83456, 2) })
                        s.Write(p, 0, p.Length);
                    // Keep-alive: a TINY_NONE from the game is answered with one.
                    s.Write(new byte[] { 1, (byte)PacketType.ISP_TINY, 0, 0 }, 0, 4);
                    read = 0;
                    while (read < 4)
                        read += s.Read(tiny, read, 4 - read);
                    Assert.Equal(new byte[] { 1, (byte)PacketType.ISP_TINY, 0, 0 }, tiny);
                }
                Assert.True(Loopback.WaitFor(() => lap != null), "lap");
                Assert.Equal(7, sta.ViewPLID);
                Assert.Equal("BL1R", sta.Track);
                Assert.Equal(5, sta.RaceLaps);
                Assert.Equal("XRT", npl.CName);
                Assert.Equal(TimeSpan.FromMilliseconds(83456), lap.LTime);
                Assert.Equal(2, lap.LapsDone);
                // The game closed the connection.
                Assert.True(Loopback.WaitFor(() => !insim.IsConnected), "closed");
            }
            finally
            {
                insim.Dispose();
                game.Stop();
            }
        }
    }
}
