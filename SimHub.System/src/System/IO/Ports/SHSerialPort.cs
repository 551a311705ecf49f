/*
 * Adapts a wrapped SHSerialPortFix to the SHSerialPortBase contract. Properties, reads, buffer
 * discards and WriteLine go straight to the wrapped port. The base class's public Open, Close and
 * Write reach it through the protected Internal overrides here, which is where open tracking and
 * the optional write retry are applied. Both constructors build the wrapped port and route its
 * data and error events through the base raise methods, so subscribers receive this object as the
 * sender.
 */
using SimHub.SHSerialPortRemote;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace System.IO.Ports
{
    /// <summary>
    /// Concrete port over SHSerialPortFix. It forwards settings and I/O to the wrapped SerialPort
    /// and leaves open-tracking and retries to the base class.
    /// </summary>
    public class SHSerialPort : SHSerialPortBase, ISerialPort, IDisposable
    {
        /// <summary>
        /// Assigned once in either constructor and never replaced, so every member here works on
        /// the same underlying port.
        /// </summary>
        private SHSerialPortFix port;

        /// <summary>
        /// Reads the wrapped port's own state rather than the base Owned flag, so a port closed
        /// directly underneath still reports false.
        /// </summary>
        public override bool IsOpen => port.IsOpen;

        /// <summary>
        /// Settings pass straight through with no checks here; the wrapped port validates values
        /// and decides whether a change applies while open.
        /// </summary>
        public override int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }
        public override string NewLine { get => port.NewLine; set => port.NewLine = value; }
        public override string PortName { get => port.PortName; set => port.PortName = value; }
        public override bool DtrEnable { get => port.DtrEnable; set => port.DtrEnable = value; }
        public override bool RtsEnable { get => port.RtsEnable; set => port.RtsEnable = value; }
        public override int BaudRate { get => port.BaudRate; set => port.BaudRate = value; }
        public override StopBits StopBits { get => port.StopBits; set => port.StopBits = value; }
        public override int DataBits { get => port.DataBits; set => port.DataBits = value; }
        public override Parity Parity { get => port.Parity; set => port.Parity = value; }
        public override int WriteTimeout { get => port.WriteTimeout; set => port.WriteTimeout = value; }
        public override Handshake Handshake { get => port.Handshake; set => port.Handshake = value; }
        public override int BytesToRead => port.BytesToRead;
        public override int ReceivedBytesThreshold { get => port.ReceivedBytesThreshold; set => port.ReceivedBytesThreshold = value; }
        public override int WriteBufferSize { get => port.WriteBufferSize; set => port.WriteBufferSize = value; }

        protected override void OpenInternal()
        {
            // Called by the base Open inside its lock; any exception goes back to Open, which may
            // add the current user's usage name to an access-denied message.
            port.Open();
        }

        /// <summary>
        /// Names holding a comma are rejected. With logging set, the caller gets a
        /// LoggingSerialPort wrapper instead of the raw port.
        /// </summary>
        public static ISerialPort CreatePort(string portName, int baudRate, bool logging = false)
        {
            if (portName.Contains(","))
                throw new NotSupportedException();
            // The cast lets the logging wrapper replace the result in the same variable.
            var result = (ISerialPort)new SHSerialPort(portName, baudRate);
            if (logging)
                result = new LoggingSerialPort(result, null);
            return result;
        }

        private void Res_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Only the event type is forwarded; listeners must read the data from this port
            // themselves.
            RaiseDataReceived(e.EventType);
        }

        public override void BaseStreamFlush()
        {
            // When BaseStream is null, nothing is flushed and no error is raised.
            port.BaseStream?.Flush();
        }

        public override void DiscardInBuffer()
        {
            port.DiscardInBuffer();
        }

        public override void DiscardOutBuffer()
        {
            port.DiscardOutBuffer();
        }

        /// <summary>
        /// The base Dispose runs first so tracking is cleared and SerialPortDisposed fires before
        /// the native port is released.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            port.Dispose();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Reads do not go through the base retry ladder; only the Internal write methods are
            // wrapped by WithRetry when AllowRetry is set.
            return port.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return port.ReadByte();
        }

        public override string ReadExisting()
        {
            return port.ReadExisting();
        }

        public override string ReadLine()
        {
            return port.ReadLine();
        }

        protected override void CloseInternal()
        {
            // The base Close clears tracking in a finally block, so tracking is removed even if
            // this throws.
            port.Close();
        }

        protected override void WriteInternal(byte[] buffer, int offset, int count)
        {
            // Under retry this may run up to three times for one Write call, with a close and
            // reopen before the third.
            port.Write(buffer, offset, count);
        }

        protected override void WriteInternal(string text)
        {
            port.Write(text);
        }

        public SHSerialPort(string portName, int baudRate)
        {
            port = new SHSerialPortFix(portName, baudRate);
            // Handlers stay attached for the wrapped port's lifetime and are not removed in
            // Dispose.
            port.DataReceived += new SerialDataReceivedEventHandler(Res_DataReceived);
            port.ErrorReceived += new SerialErrorReceivedEventHandler(Res_ErrorReceived);
        }

        private void Res_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            RaiseArrorReceived(e.EventType);
        }

        public SHSerialPort(string portName)
        {
            port = new SHSerialPortFix(portName);
            port.DataReceived += new SerialDataReceivedEventHandler(Res_DataReceived);
            port.ErrorReceived += new SerialErrorReceivedEventHandler(Res_ErrorReceived);
        }

        public override void WriteLine(string text)
        {
            // Calls the wrapped port directly rather than the base Write, so WriteLine is never
            // retried.
            port.WriteLine(text);
        }

        /// <summary>
        /// Hides the base SetUsage so fluent calls keep the SHSerialPort type.
        /// </summary>
        public new SHSerialPort SetUsage(string usageName)
        {
            base.SetUsage(usageName);
            return this;
        }

        /// <summary>
        /// Enumeration failures give an empty array, so callers never see the exception.
        /// </summary>
        public static string[] GetPortNames()
        {
            try
            {
                // Queries the system list directly and does not depend on any instance's tracking.
                return SerialPort.GetPortNames();
            }
            catch
            {
                return new string[] { };
            }
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            // No token is accepted, so the read can only end by completing or failing on the
            // stream.
            return port.BaseStream.ReadAsync(buffer, offset, count);
        }

        /// <summary>
        /// The token is not passed to BaseStream.WriteAsync, so cancellation cannot stop a write
        /// that has started.
        /// </summary>
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            return port.BaseStream.WriteAsync(buffer, offset, count);
        }
    }
}
