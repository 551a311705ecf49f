using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using SerialDash;
using SimHub.Tests.SimHubSystem;

namespace SimHub.Tests.SerialDash
{
    /// <summary>
    /// Stand-in for an Arduino dash at the end of a DevicePort: it takes the ArqSerial datagrams,
    /// acks them, splits their payload into dash commands and answers the queries.
    /// </summary>
    public class DashDevice : IDisposable
    {
        public readonly DevicePort Port = new DevicePort();
        public readonly ConcurrentQueue<byte[]> Commands = new ConcurrentQueue<byte[]>();

        public string Features = "TU";
        public string Name = "TestDash";
        public string UniqueId = "ID42";
        public byte Modules = 1, RgbLeds = 2, AdditionalButtons = 3, Lcds = 1, Motors = 0;
        public byte[] Buttons = { 0 };

        /// <summary>
        /// Payload bytes are carried across datagrams, since one dash command may be split between
        /// two.
        /// </summary>
        private readonly List<byte> stream = new List<byte>();
        private readonly Thread thread;
        private volatile bool stop;
        /// <summary>
        /// -1 lies outside the byte range, so the first datagram is never taken as a repeat.
        /// </summary>
        private int lastId = -1;

        public DashDevice()
        {
            // Background, so a device thread that Dispose cannot join in time does not keep the
            // test run alive.
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Polls every 50 ms so that stop is seen within about that time. It then unwinds Run
        /// through OperationCanceledException.
        /// </summary>
        private byte Next()
        {
            while (true)
            {
                if (Port.ToDevice.TryTake(out byte b, 50)) return b;
                if (stop) throw new OperationCanceledException();
            }
        }

        private void Run()
        {
            try
            {
                while (true)
                {
                    // Resent datagrams come after a preamble of zeros.
                    byte h = Next();
                    // A datagram starts with two bytes of 1. Any other byte is dropped, one at a
                    // time, until that start is found.
                    if (h != 1) continue;
                    if (Next() != 1) continue;
                    // There is one length byte, so a datagram carries at most 255 payload bytes.
                    byte id = Next(), len = Next();
                    var data = new byte[len];
                    for (int i = 0; i < len; i++) data[i] = Next();
                    Next(); // crc, checked by the ArqSerial tests
                    // The ack goes out before the repeat check, so a resent datagram is acked
                    // again.
                    Port.Send(3, id);
                    // A datagram resent after a slow ack is acked again but taken once.
                    if (id == lastId) continue;
                    lastId = id;
                    stream.AddRange(data);
                    Parse();
                }
            }
            catch (OperationCanceledException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Argument bytes after the header and command, and 0 for the queries. SENDRGB takes 3 per
        /// LED, so 2 LEDs make an 8-byte frame.
        /// </summary>
        private int ArgumentLength(byte command)
        {
            switch (command)
            {
                case DashProtocol.PROTOCOL_COMMAND_SENDTEXT: return 11;
                case DashProtocol.PROTOCOL_COMMAND_SENDRGB: return 3 * RgbLeds;
                case DashProtocol.PROTOCOL_COMMAND_BOOST: return 1;
                case DashProtocol.PROTOCOL_COMMAND_TACHIMETER: return 3;
                case DashProtocol.PROTOCOL_COMMAND_SENDLEDMATRIX: return 10;
                default: return 0;
            }
        }

        private void Parse()
        {
            while (stream.Count >= 2)
            {
                if (stream[0] != DashProtocol.PROTOCOL_COMMAND_HEADER) { stream.RemoveAt(0); continue; }
                byte command = stream[1];
                int length = 2 + ArgumentLength(command);
                if (command == DashProtocol.PROTOCOL_COMMAND_NOKIALCD)
                {
                    // The sub-command decides the length, so wait until it has arrived.
                    if (stream.Count < 3) return;
                    length = LcdLength(stream[2]);
                    if (length < 0) return;
                }
                if (command == DashProtocol.PROTOCOL_COMMAND_MOTORS)
                {
                    if (stream.Count < 3) return;
                    // Only SENDDATA carries motor values, one byte per motor, for a length of 3 +
                    // Motors.
                    length = stream[2] == DashProtocol.PROTOCOL_COMMAND_MOTORS_SENDDATA ? 3 + Motors : 3;
                }
                if (command == DashProtocol.PROTOCOL_COMMAND_USERPROTOCOL)
                {
                    // A user-protocol frame runs up to and including the first newline in the
                    // buffer.
                    int nl = stream.IndexOf((byte)'\n');
                    if (nl < 0) return;
                    length = nl + 1;
                }
                if (stream.Count < length) return;
                var frame = stream.Take(length).ToArray();
                stream.RemoveRange(0, length);
                // Enqueued before Answer, which reads the sub-command from Commands.Last().
                Commands.Enqueue(frame);
                Answer(command);
            }
        }

        /// <summary>
        /// Header, 'K', sub-command, then the LCD index and the arguments; -1 while a text is not
        /// complete.
        /// </summary>
        private int LcdLength(byte sub)
        {
            switch (sub)
            {
                case DashProtocol.PROTOCOL_COMMAND_NOKIALCD_COUNT:
                case DashProtocol.PROTOCOL_COMMAND_NOKIALCD_COUNTOLED: return 3;
                case DashProtocol.PROTOCOL_COMMAND_NOKIALCD_DRAW_LINE: return 4 + 5;
                case DashProtocol.PROTOCOL_COMMAND_NOKIALCD_DRAW_TICK_LINE:
                case DashProtocol.PROTOCOL_COMMAND_NOKIALCD_RECTANGLE:
                case DashProtocol.PROTOCOL_COMMAND_NOKIALCD_FILL_RECTANGLE: return 4 + 6;
                case DashProtocol.PROTOCOL_COMMAND_NOKIALCD_PRINT:
                    // The text starts after the LCD index and seven argument bytes, at index 11.
                    // The search starts there because argument bytes may equal the terminator. In
                    // {3, K, 'P', 0, 2, 3, 1, 1, 1, 0, 0, 'H', 'i', 0} the zero at 13 ends the
                    // frame, giving length 14.
                    if (stream.Count <= 4 + 7) return -1;
                    int end = stream.IndexOf(DashProtocol.PROTOCOL_COMMAND_NOKIALCD_PRINT_TERMINATOR, 4 + 7);
                    return end < 0 ? -1 : end + 1;
                // Header, 'K', sub-command and LCD index only, as for clear and display.
                default: return 4;
            }
        }

        private void Reply(params byte[] data)
        {
            // The length is cast to one byte, so a reply carries at most 255 data bytes.
            var block = new List<byte> { 6, (byte)data.Length };
            block.AddRange(data);
            block.Add(32);
            Port.Send(block.ToArray());
        }

        private void Answer(byte command)
        {
            switch (command)
            {
                case DashProtocol.PROTOCOL_COMMAND_GETFEATURES: Reply(Encoding.ASCII.GetBytes(Features + "\n")); break;
                // Padded to 20 characters. A longer name is sent whole, not cut.
                case DashProtocol.PROTOCOL_COMMAND_GETDEVICENAME: Reply(Encoding.ASCII.GetBytes(Name.PadRight(20))); break;
                case DashProtocol.PROTOCOL_COMMAND_GETUNIQUEID: Reply(Encoding.ASCII.GetBytes(UniqueId.PadRight(20))); break;
                case DashProtocol.PROTOCOL_COMMAND_MODULECOUNT: Reply(Modules); break;
                case DashProtocol.PROTOCOL_COMMAND_SIMPLEMODULECOUNT: Reply(0); break;
                case DashProtocol.PROTOCOL_COMMAND_RGBLEDCOUNT: Reply(RgbLeds); break;
                case DashProtocol.PROTOCOL_COMMAND_ADDITIONALBUTTONSCOUNT: Reply(AdditionalButtons); break;
                case DashProtocol.PROTOCOL_COMMAND_GETBUTTONS: Reply(Buttons); break;
                case DashProtocol.PROTOCOL_COMMAND_MOTORS:
                    // Commands.Last() is the frame Parse has just enqueued. Only the count
                    // sub-command is answered.
                    if (Commands.Last()[2] == DashProtocol.PROTOCOL_COMMAND_MOTORS_COUNT) Reply(Motors);
                    break;
                case DashProtocol.PROTOCOL_COMMAND_NOKIALCD:
                    var frame = Commands.Last();
                    if (frame[2] == DashProtocol.PROTOCOL_COMMAND_NOKIALCD_COUNT) Reply(Lcds);
                    if (frame[2] == DashProtocol.PROTOCOL_COMMAND_NOKIALCD_COUNTOLED) Reply(0);
                    break;
            }
        }

        public byte[] Command(byte command) => Commands.FirstOrDefault(i => i[1] == command);

        /// <summary>
        /// Send only flushes, so the last datagrams may still be on their way.
        /// </summary>
        public void WaitFor(Func<bool> condition)
        {
            // Gives up silently after two seconds, and the caller's assert then reports what is
            // missing.
            var until = DateTime.UtcNow.AddSeconds(2);
            while (!condition() && DateTime.UtcNow < until) Thread.Sleep(5);
        }

        /// <summary>
        /// A length over 3 leaves out the count queries and keeps the drawing frames.
        /// </summary>
        public List<byte[]> LcdCommands() => Commands.Where(i => i[1] == DashProtocol.PROTOCOL_COMMAND_NOKIALCD && i.Length > 3).ToList();

        public void Dispose()
        {
            stop = true;
            thread.Join(2000);
        }
    }
}
