// Stand-in for the outside library InSimDotNet (namespace InSimDotNet): the InSim client as
// LFSReader calls it. Connects to the game's InSim TCP port, sends IS_ISI, answers the keep-alive
// and hands each received packet of a bound type to its handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using InSimDotNet.Packets;

namespace InSimDotNet
{
    public class InSimSettings
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 29999;
        public string Admin { get; set; }
        public string IName { get; set; }
        public ushort Flags { get; set; }
        public ushort Interval { get; set; }
        public char Prefix { get; set; }
    }

    public class InSim : IDisposable
    {
        private static readonly Dictionary<PacketType, Func<InSimPacket>> factories = new Dictionary<PacketType, Func<InSimPacket>>
        {
            [PacketType.ISP_TINY] = () => new IS_TINY(),
            [PacketType.ISP_STA] = () => new IS_STA(),
            [PacketType.ISP_LAP] = () => new IS_LAP(),
            [PacketType.ISP_SPX] = () => new IS_SPX(),
            [PacketType.ISP_NPL] = () => new IS_NPL(),
            [PacketType.ISP_RST] = () => new IS_RST(),
            [PacketType.ISP_FIN] = () => new IS_FIN(),
        };

        private readonly Dictionary<Type, List<Action<InSim, InSimPacket>>> handlers = new Dictionary<Type, List<Action<InSim, InSimPacket>>>();
        private TcpClient client;
        private NetworkStream stream;
        private Thread receiveThread;
        private readonly object sendLock = new object();

        public bool IsConnected => client != null && client.Connected;

        public void Bind<T>(Action<InSim, T> handler) where T : InSimPacket
        {
            lock (handlers)
            {
                if (!handlers.TryGetValue(typeof(T), out var list))
                    handlers[typeof(T)] = list = new List<Action<InSim, InSimPacket>>();
                list.Add((i, p) => handler(i, (T)p));
            }
        }

        public void Initialize(InSimSettings settings)
        {
            if (IsConnected)
                throw new InvalidOperationException("InSim is already connected");
            client = new TcpClient();
            client.Connect(settings.Host, settings.Port);
            stream = client.GetStream();
            Send(new IS_ISI { ReqI = 1, Admin = settings.Admin, IName = settings.IName, Flags = settings.Flags, Interval = settings.Interval, Prefix = settings.Prefix });
            receiveThread = new Thread(Receive) { IsBackground = true };
            receiveThread.Start();
        }

        public void Send(ISendable packet)
        {
            var buffer = packet.GetBuffer();
            lock (sendLock)
            {
                if (stream == null)
                    throw new InvalidOperationException("InSim is not connected");
                stream.Write(buffer, 0, buffer.Length);
            }
        }

        private void Receive()
        {
            var s = stream;
            try
            {
                var header = new byte[1];
                while (ReadFull(s, header, 1))
                {
                    var size = header[0] * 4;
                    if (size < 4)
                        break;
                    var body = new byte[size - 1];
                    if (!ReadFull(s, body, body.Length))
                        break;
                    Dispatch(body);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            Disconnect();
        }

        private void Dispatch(byte[] body)
        {
            var type = (PacketType)body[0];
            // Only the seven types registered above are decoded. A packet of any other type is
            // dropped even if a handler is bound, while InSimDotNet decodes every packet type.
            if (!factories.TryGetValue(type, out var factory))
                return;
            var packet = factory();
            using (var r = new BinaryReader(new MemoryStream(body, 1, body.Length - 1)))
                packet.Read(r);

            // Keep-alive: the game sends TINY_NONE and drops clients that do not answer.
            if (packet is IS_TINY tiny && tiny.SubT == TinyType.NONE && tiny.ReqI == 0)
                Send(new IS_TINY { SubT = TinyType.NONE });

            List<Action<InSim, InSimPacket>> list;
            lock (handlers)
            {
                if (!handlers.TryGetValue(packet.GetType(), out list))
                    return;
                list = new List<Action<InSim, InSimPacket>>(list);
            }
            foreach (var h in list)
                h(this, packet);
        }

        private static bool ReadFull(Stream s, byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                var n = s.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        public void Disconnect()
        {
            lock (sendLock)
            {
                stream?.Dispose();
                stream = null;
                client?.Close();
                client = null;
            }
        }

        public void Dispose() => Disconnect();
    }
}
