using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ArqSerialLib
{
    /// <summary>
    /// Auto reemit request ofn serial data. SerialPort with ARQ protocol for any type of transport
    /// This class enables transmission of serial data with ARQ (Automatic Repeat reQuest), which
    /// is necessary on a serial port because otherwise protocol data may be interpreted as noise on
    /// the data link layer leading to synchronization loss without way of recovery.
    /// 
    /// Loss of data can still occur (on the transport layer) if the end point of a pipe buffer for IN stream doesn't read
    /// the data fast enough and the AO stream goes ahead until other end (source) is also blocked
    /// </summary>
    public class ArqSerial

    {
        public delegate void CustomPacketReceivedDelegate(object sender, byte packetType, byte[] data);
        public event CustomPacketReceivedDelegate CustomPacketReceived;

        /// <summary>
        /// Event is raised if an ACK packet arrived
        /// </summary>
        /// <param name="lastValidPacketId"></param>
        public delegate void PacketEventDelegate(int lastValidPacketId);

        public event PacketEventDelegate ACQArrived;

        /// <summary>
        /// Event is raised if a NACK packet arrived
        /// </summary>
        /// <param name="lastValidPacketId"></param>
        /// <param name="reason"></param>
        /// <param name="infos"></param>
        public delegate void NACKPacketEventDelegate(int lastValidPacketId, int reason, int infos);

        public event NACKPacketEventDelegate NACQArrived;

        public delegate void MessageArrivedDelegate(string message);

        public event MessageArrivedDelegate DebugMessageArrived;

        /// <summary>
        /// Holds sent datagrams in send order until acknowledged; only the head is ever removed, so
        /// an ACK for a later id leaves it in place.
        /// </summary>
        private readonly ConcurrentQueue<DataGram> SentDatagrams = new ConcurrentQueue<DataGram>();

        /// <summary>
        /// Delay in ms between checks for ahead datagrams (Default = 2)
        /// </summary>
        private readonly int sleepDelay = 2;

        /// <summary>
        /// Code page 1252 maps each char to one byte, so string length equals byte count on the
        /// wire.
        /// </summary>
        private static readonly Encoding encoding = Encoding.GetEncoding(1252);

        /// <summary>
        /// Byte expected after the content of data and debug message packets
        /// </summary>
        private const byte Terminator = 32;

        /// <summary>
        /// Current count of datagrams not yet confirmed by the receiver
        /// </summary>
        public long Ahead
        {
            get
            {
                return this.SentDatagrams.Count;
            }
        }

        /// <summary>
        /// Get baudrate of the serial port
        /// </summary>
        public int BaudRate
        {
            get
            {
                return this.Serial.BaudRate;
            }
            set
            {
                this.Serial.BaudRate = value;
            }
        }

        /// <summary>
        /// Get number of received bytes waiting in the IN buffer
        /// </summary>
        public int BytestoRead
        {
            get
            {
                return this.IncomingData.Count;
            }
        }

        /// <summary>
        /// Payload size of a datagram - shorter datagrams will be transmitted faster but resultin in lower throughput 
        /// due to protocol overhead
        /// </summary>
        public int DatagramMaxLength { get; set; }

        /// <summary>
        /// Get or Set DTR Enable related to serial port with ARQ protocol
        /// </summary>
        public bool DtrEnable
        {
            get
            {
                return this.Serial.DtrEnable;
            }
            set
            {
                this.Serial.DtrEnable = value;
            }
        }

        /// <summary>
        /// Number of NACK packets received
        /// </summary>
        public long FailedDatagramsCount { get; private set; }

        /// <summary>
        /// Return if port is open with ARQ protocol
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.Serial.IsOpen;
            }
        }

        /// <summary>
        /// If there are not acknowledged datagrams equal to this count (aheadDatagrams) then send blocks until acknowledge received
        /// </summary>
        public int MaxAheadDatagrams { get; set; }

        /// <summary>
        /// Get or set parity-checking protocol related to serial port
        /// </summary>
        public Parity Parity
        {
            get
            {
                return this.Serial.Parity;
            }
            set
            {
                this.Serial.Parity = value;
            }
        }

        /// <summary>
        /// Get serial port name related to serial port with ARQ protocol
        /// </summary>
        public string PortName
        {
            get
            {
                return this.Serial.PortName;
            }
        }
        
        /// <summary>
        /// count of received datagrams
        /// </summary>
        public long ReceivedDatagramsCount { get; private set; }

        /// <summary>
        /// Count of reemited datagrams - resent after timeout/no ack received
        /// </summary>
        public long ReemitedDatagramsCount { get; private set; }

        /// <summary>
        /// Number of datagrams that was tried to be send ahead but line was blocked and datagram have been resend
        /// </summary>
        public long ReemitedDatagramsDueToWait { get; private set; }

        /// <summary>
        /// Get or Set Rts Enable related to serial port with ARQ protocol
        /// </summary>
        public bool RtsEnable
        {
            get
            {
                return this.Serial.RtsEnable;
            }
            set
            {
                this.Serial.RtsEnable = value;
            }
        }

        /// <summary>
        /// Count of datagrams sent
        /// </summary>
        public long SentDatagramsCount { get; private set; }

        /// <summary>
        /// Access to the serial port with ARQ protocol
        /// </summary>
        public SHSerialPort Serial { get; }

        /// <summary>
        /// Write timeout in ms - default 500
        /// </summary>
        public int WriteTimeout
        {
            get
            {
                return this.Serial.WriteTimeout;
            }
            set
            {
                this.Serial.WriteTimeout = value;
            }
        }
        
        /// <summary>
        /// The defaults give 10-byte payloads with at most 2 unacknowledged datagrams before Write
        /// blocks.
        /// </summary>
        public ArqSerial(string portName, int baudRade, int datagramMaxLength=10, int maxAheadDatagrams = 2)


        {
            this.Serial = new SHSerialPort(portName, baudRade).SetUsage("Arduino");
            this.Serial.WriteTimeout = 500; // 500ms witeout
            this.Serial.ReadTimeout = -1;   // infinite read timeout for base function.
                                            // reading is not performed on main thread so it doesn't matter anyway.
            this.Serial.DtrEnable = true;   // yes we need DTR for arduino nano
            
            this.DatagramMaxLength = datagramMaxLength;
            this.MaxAheadDatagrams = maxAheadDatagrams;
            
            // A threshold of 1 raises the port's data event for every byte received.
            this.Serial.ReceivedBytesThreshold = 1;     // buffer as little data as possible. Less
                                                        // chances to have issues with too much data
                                                        // in buffer and complex processing - we deal
                                                        // with small chunks of data each time.
        }

        public ArqSerial(SHSerialPort sp, int datagramMaxLength = 10, int maxAheadDatagrams = 2)


        {
            this.Serial = sp;
            this.Serial.WriteTimeout = 500; // 500ms witeout
            this.Serial.ReadTimeout = -1;   // infinite read timeout for base function.
                                            // reading is not performed on main thread so it doesn't matter anyway.
            this.Serial.DtrEnable = true;   // yes we need DTR for arduino nano

            this.DatagramMaxLength = datagramMaxLength;
            this.MaxAheadDatagrams = maxAheadDatagrams;


            this.Serial.ReceivedBytesThreshold = 1;     // buffer as little data as possible. Less
                                                        // chances to have issues with too much data
                                                        // in buffer and complex processing - we deal
                                                        // with small chunks of data each time.
        }
        
        /// <summary>
        /// -1 means no datagram sent yet; the first one gets the stream start id 255.
        /// </summary>
        private int currentPacketId = -1;

        /// <summary>
        /// Read timeout in ms
        /// </summary>
        public int ReadTimeout { get; set; } = 1000;

        /// <summary>
        /// Filled by the reader thread and drained by ReadByte, hence a concurrent queue.
        /// </summary>
        private ConcurrentQueue<byte> IncomingData = new ConcurrentQueue<byte>();

        private readonly object lockObj = new object();

        /// <summary>
        /// How many attempted reemitting of ALL datagrams in case of no acq against oldest ones after 100ms happening
        /// </summary>
        public int ReemitLimit { get; set; } = 20;
        /// <summary>
        /// Enables counting of reemitted datagrams in the statistics
        /// </summary>
        public bool ReemitStatsEnabled { get; set; } = true;
        
        /// <summary>
        /// Not synchronized; Write, Flush and the Read methods are meant to be called from one
        /// thread.
        /// </summary>
        private List<byte> OutcomingData = new List<byte>();
        
        public event StatusChangedDelegate StatusChanged;

        /// <summary>
        /// StatusChanged delegate
        /// </summary>
        /// <param name="message"></param>
        public delegate void StatusChangedDelegate(string message);

        /// <summary>
        /// Removes the escape byte 1 placed before a 0 or 1 in received packet data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] DecodePacketData(List<byte> data)
        {
            // Walks backwards so an escaped 0 or 1 is seen before its leading 1, which is then
            // skipped with i--. A 0 or 1 in the last position is kept as is.
            var fixedData = new List<byte>();
            for (int i = data.Count - 1; i >= 0; i--)
            {
                if (data[i] == 1 || data[i] == 0)
                {
                    if (i < data.Count - 1)
                    {
                        // A 0 or 1 not preceded by a 1 is dropped. Example: {5,1,0,7} decodes to
                        // {5,0,7}.
                        if (i > 0 && data[i - 1] == 1)
                        {
                            fixedData.Add(data[i]);
                            i--;
                        }
                    }
                    else fixedData.Add(data[i]);
                }
                else fixedData.Add(data[i]);
            }

            // Bytes were collected last to first, so reverse to restore order.
            fixedData.Reverse();
            return fixedData.ToArray();
        }

        /// <summary>
        /// Close serial connection
        /// </summary>
        public void Close()
        {
            this.Serial?.Close();
        }

        /// <summary>
        /// Discard IN buffer
        /// </summary>
        public void DiscardInBuffer()
        {
            this.Serial.DiscardInBuffer();
            // Replaced rather than drained; bytes the reader thread enqueues into the old queue at
            // the same moment are lost.
            this.IncomingData = new ConcurrentQueue<byte>();
        }

        /// <summary>
        /// Force flush of current datagram and wait for outcoming data to be flushed out.
        /// It does not wait until all ackownledges are received!
        /// </summary>
        public void Flush()
        {
            this.FlushOutcoming(true);
        }

        /// <summary>
        /// Return a description of current transmission speed and error rates etc.
        /// </summary>
        /// <returns></returns>
        public string GetStatusDescription()
        {
            return
                $"Packetsize= {DatagramMaxLength}, Packetbuffer = {MaxAheadDatagrams}, SentDatagramsCount = {SentDatagramsCount}, FailedCount = {FailedDatagramsCount}, ReemitedCount = {ReemitedDatagramsCount}, ReemitedDuetoWait = {ReemitedDatagramsDueToWait}, Current ahead = {SentDatagrams.Count}";
        }

        /// <summary>
        /// Open serial connection
        /// </summary>
        public void Open()
        {
            // Opening is skipped if the port was already open, but a new reader thread is started
            // on every call.
            if (!this.Serial.IsOpen)
                Serial.OpenAndTrackUsage();
            var thread = new Thread(() =>
            {
                try
                {
                    // The loop ends when the port closes; any exception ends the thread silently.
                    while (Serial.IsOpen)
                    {
                        ReadIncomingData();
                    }
                }
                catch
                {
                }
            })
            {
                Priority = ThreadPriority.Normal,
            };
            thread.Start();
        }

        /// <summary>
        /// Read one byte from IN buffer
        /// </summary>
        /// <returns></returns>
        public byte ReadByte()
        {
            // Pending output is flushed and all acks awaited first, so a reply to data just
            // written can arrive.
            FlushOutcoming(true);
            this.Sync();
            DateTime start = DateTime.UtcNow;
            while (this.IncomingData.Count == 0)
            {
                if ((DateTime.UtcNow - start).TotalMilliseconds > this.ReadTimeout)
                {
                    // Rechecked after the timeout so a byte that arrived during the last sleep is
                    // still returned.
                    if (this.IncomingData.Count != 0)
                    {
                        break;
                    }
                    throw new TimeoutException();
                }
                System.Threading.Thread.Sleep(sleepDelay);
            }

            this.IncomingData.TryDequeue(out byte result);
            return result;
        }

        /// <summary>
        /// Raw byte to character from IN buffer
        /// </summary>
        /// <returns></returns>
        public char ReadChar()
        {
            return (char)this.ReadByte();
        }

        /// <summary>
        /// Return a line from IN buffer
        /// </summary>
        /// <returns></returns>
        public string ReadLine()
        {
            string result = string.Empty;
            // Loops until a '\n' byte; it is not included in the result and any ReadByte timeout
            // aborts the whole line.
            for (char b = (char)this.ReadByte(); b != '\n'; b = (char)this.ReadByte())
            {
                // Each byte maps to the char with the same code, not through code page 1252.
                result += b.ToString();
            }
            return result;
        }

        /// <summary>
        /// Explicit sync the OUT buffer content up to 0 acks pending. This ensures the data is really sent on the serial port
        /// </summary>
        public void Sync()
        {
            FlushOutcoming(true);

            // Blocks until every sent datagram is acknowledged, reemitting on the way, or throws
            // TimeoutException.
            SynchronizeUpTo(0);

        }

        /// <summary>
        /// Write one byte to OUT buffer
        /// </summary>
        /// <param name="data"></param>
        public void Write(byte data)
        {
            this.Write(new byte[]{data});
        }

        /// <summary>
        /// Write a plain string
        /// </summary>
        /// <param name="text"></param>
        public void Write(string text)
        {
            this.Write(encoding.GetBytes(text));
        }

        /// <summary>
        /// Write a plain byte array to the OUT buffer - complete datagrams are sent immediately
        /// </summary>
        /// <param name="data"></param>
        public void Write(params byte[] data)
        {
            this.OutcomingData.AddRange(data);
            this.FlushOutcoming(false);
        }

        /// <summary>
        /// Write a plain string followed by line feed character \n (10/0x0A)
        /// </summary>
        /// <param name="text"></param>
        public void WriteLine(string text)
        {
            this.Write(encoding.GetBytes(text+ '\n'));
        }

        private void FlushOutcoming(bool all)
        {
            // With all == false only full datagrams are sent; a shorter tail stays buffered until
            // more data or a flush.
            while (all || this.OutcomingData.Count >= DatagramMaxLength)
            {
                StatusChanged?.Invoke(GetStatusDescription());
                List<byte> d;

                // A forced flush sends everything, including a partial last datagram; GetDatagrams
                // splits it if longer than DatagramMaxLength.
                if (all)
                {
                    d = this.OutcomingData;
                    this.OutcomingData = new List<byte>();
                }
                else
                {
                    d = this.OutcomingData.Take(this.DatagramMaxLength).ToList();
                    // Math.Min keeps RemoveRange in bounds.
                    this.OutcomingData.RemoveRange(0, Math.Min(this.OutcomingData.Count, this.DatagramMaxLength));
                }
                foreach (DataGram datagram in GetDatagrams(d))
                {
                    // Waits until fewer than MaxAheadDatagrams are unacknowledged before sending
                    // another.
                    SynchronizeUpTo(this.MaxAheadDatagrams);
                    SentDatagramsCount++;
                    SendDatagram(datagram);
                }
                // Stops a forced flush from looping once the buffer is empty.
                if (this.OutcomingData.Count == 0)
                {
                    break;
                }
            }
        }
        
        private IEnumerable<DataGram> GetDatagrams(List<byte> data)
        {
            for (int index = 0; index < data.Count; index += this.DatagramMaxLength)
            {
                var datagram = new DataGram
                {
                    Data = data.Skip(index).Take(this.DatagramMaxLength).ToArray()
                };

                // Length is a byte, so DatagramMaxLength above 255 would truncate it.
                datagram.Length = (byte) datagram.Data.Length;
                // Empty slices get no id and are not sent.
                if (datagram.Length > 0)
                {
                    if (currentPacketId == -1)
                    {
                        datagram.PacketId = 255; // stream start paket id
                        currentPacketId = 128; // allow going back to 128 later.
                    }
                    else {
                        // After the first datagram ids cycle 0..128: 128 -> 0, 127 -> 128, so 255
                        // occurs only once per stream.
                        currentPacketId = (currentPacketId + 1) % 129;
                        datagram.PacketId = (byte)currentPacketId; 
                    }

                    // The checksum covers id, length and payload, not header bytes.
                    datagram.CRC = CRC8.ComputeChecksum(new byte[]{datagram.PacketId, datagram.Length}, datagram.Data);
                    yield return datagram;
                }
            }
        }

        private void ReadIncomingData()
        {
            try
            {
                // The first byte selects the packet type; unknown types are dropped and the next
                // byte is read as a new type.
                var packetType = (byte)this.Serial.ReadByte();
                // Counts every incoming packet, including acks and unknown types.
                ReceivedDatagramsCount++;

                if (packetType == 3)
                {
                    var lastValidPacketId = (byte)this.Serial.ReadByte();
                    // An ACK with nothing outstanding is ignored and raises no event.
                    if (this.SentDatagrams.Count > 0)
                    {
                        ACQArrived?.Invoke(lastValidPacketId);

                        // Dequeue the oldest outcoming datagram if its packetId matches
                        if (this.SentDatagrams.TryPeek(out var item) &&
                            item.PacketId == lastValidPacketId)
                        {
                            this.SentDatagrams.TryDequeue(out item);
                        }
                    }
                }
                else if (packetType == 4 ||
                         packetType == 5)
                {
                    var lastValidPacketId = (byte)this.Serial.ReadByte();
                    var reason = (byte)this.Serial.ReadByte();


                    // Type 4 triggers resending of all outstanding datagrams; type 5 is only
                    // counted.
                    if (packetType == 4)
                    {
                        NACQArrived?.Invoke(lastValidPacketId, reason, 0);
                        // Runs on the reader thread, so no further acks are processed while
                        // resending.
                        ReemitAll();
                    }

                    FailedDatagramsCount++;
                }
                else if (packetType == 6)
                {
                    var rawData = new List<byte>();
                    var blockLength = (byte)this.Serial.ReadByte();
                    for (int i = 0; i < blockLength; i++)
                    {
                        rawData.Add((byte)this.Serial.ReadByte());
                    }
                    // A type 6 block is kept only if followed by the terminator byte; otherwise
                    // its bytes are discarded.
                    var terminator = (byte)this.Serial.ReadByte();
                    if (terminator == Terminator)
                    {
                        foreach (byte raw in rawData)
                        {
                            this.IncomingData.Enqueue(raw);
                        }
                    }
                }
                else if (packetType == 8)
                {
                    byte data = (byte)this.Serial.ReadByte();
                    this.IncomingData.Enqueue(data);
                }
                else if (packetType == 9)
                {
                    var customPacketType = (byte)this.Serial.ReadByte();
                    var packetLen = (byte)this.Serial.ReadByte();
                    List<byte> data = new List<byte>();
                    for (int i = 0; i < packetLen; i++)
                    {
                        data.Add((byte)this.Serial.ReadByte());
                    }
                    
                    // Raised on a thread pool task so slow handlers do not stall the reader.
                    Task.Run(() => CustomPacketReceived?.Invoke(this, customPacketType, data.ToArray()));
                }
                else if (packetType == 7)
                {
                    List<byte> content = new List<byte>();
                    byte messageLen = (byte)this.Serial.ReadByte();
                    for (int i = 0; i < messageLen; i++)
                    {
                        content.Add((byte)this.Serial.ReadByte());
                    }

                    var terminator = (byte)this.Serial.ReadByte();
                    if (terminator == Terminator)
                    {
                        // Each byte maps directly to a char; the message is dropped if the
                        // terminator does not match.
                        Task.Run(() => DebugMessageArrived?.Invoke(new string(content.Select(i => (char)i).ToArray())));
                    }
                }
            }
            catch (Exception e)
            {
                // A failed asynchronous read or a closed port disposes the port, which ends the
                // reader loop.
                if (e?.TargetSite?.Name == "EndRead")
                {
                    this.Serial.Dispose();
                }
                else
                    if (!this.Serial.IsOpen) this.Serial.Dispose();
            }
        }

        private void ReemitAll()
        {
            // Serializes resends from the reader thread (NACK) and the writer (timeout).
            lock (lockObj)
            {
                // Snapshot, since acks may dequeue items while resending.
                var currentList = this.SentDatagrams.ToList();
                foreach (var dg in currentList)
                {
                    // send a preamble of null characters before each reemitted datagram
                    if (ReemitStatsEnabled) ReemitedDatagramsCount++;
                    // Four zero bytes precede each resent datagram.
                    SerialWrite(new string('\0', 4));
                    // isRetry keeps the datagram from being queued twice.
                    SendDatagram(dg, true);
                }
            }
        }

        private void SendDatagram(DataGram datagram, bool isRetry = false)
        {
            var data = datagram.GetData().ToArray();
            lock (lockObj)
            {
                // Queued before writing so an ack arriving right after the write finds it.
                if (!isRetry)
                    this.SentDatagrams.Enqueue(datagram);
                SerialWrite(data);
            }
        }

        // Write data to the serial port and flush the base stream.
        private void SerialWrite(string data)
        {
            this.Serial.Write(data);
            this.Serial.BaseStreamFlush();
        }

        // Write data to the serial port and flush the base stream.
        private void SerialWrite(byte[] data)
        {
            this.Serial.Write(data, 0, data.Length);
            this.Serial.BaseStreamFlush();
        }

        private void SynchronizeUpTo(int aheadDatagrams)
        {
            var start = DateTime.UtcNow;
            int tryCount = 0;
            // Count > 0 makes a limit of 0 mean "wait until all acknowledged" without spinning on
            // an empty queue.
            while (this.SentDatagrams.Count >= aheadDatagrams && this.SentDatagrams.Count > 0)
            {
                System.Threading.Thread.Sleep(sleepDelay);
                if (this.SentDatagrams.Count >= aheadDatagrams && this.SentDatagrams.Count > 0)
                {
                    // Every 100 ms without progress all outstanding datagrams are resent and the
                    // timer restarts.
                    if ((DateTime.UtcNow - start).TotalMilliseconds > 100)
                    {
                        tryCount++;
                        if (ReemitStatsEnabled) ReemitedDatagramsDueToWait+=this.SentDatagrams.Count;
                        ReemitAll();
                        start = DateTime.UtcNow;
                    }
                    // Gives up after more than ReemitLimit resend rounds, about 2.1 s at the
                    // default of 20.
                    if (this.SentDatagrams.Count >= aheadDatagrams && this.SentDatagrams.Count > 0 && tryCount >
                        ReemitLimit)
                    {
                        throw new TimeoutException();
                    }
                }
            }
        }
    }
}
