using System.Threading;
using System.Threading.Tasks;

namespace System.IO.Ports
{
    /// <summary>
    /// Simple interface to replace the .Net SerialPort class support remote SerialPort access
    /// </summary>
    public interface ISerialPort : IDisposable
    {
        /// <summary>
        /// True if the SerialPort is open
        /// </summary>
        bool IsOpen { get; }

        int ReadTimeout { get; set; }

        string NewLine { get; set; }

        string PortName { get; set; }

        /// <summary>
        /// Is true to enable DTR
        /// </summary>
        bool DtrEnable { get; set; }

        /// <summary>
        /// <c>true</c> to enable RTS; otherwise, <c>false</c>.
        /// </summary>
        bool RtsEnable { get; set; }

        /// <summary>
        /// The serial baud rate.
        /// </summary>
        int BaudRate { get; set; }

        /// <summary>
        /// <b>One</b>, <b>Two</b>, <b>OnePointFive</b>, <b>None</b>
        /// </summary>
        StopBits StopBits { get; set; }

        /// <summary>
        /// The serial port 'Data Bits' parameter, typically 8 :)
        /// </summary>
        int DataBits { get; set; }

        /// <summary>
        /// Define the serial <b>parity</b>
        /// </summary>
        Parity Parity { get; set; }

        /// <summary>
        /// Gets or sets the 'Write Timeout' property of the port.
        /// </summary>
        int WriteTimeout { get; set; }

        int BytesToRead { get; }

        /// <summary>
        /// The byte count required to raise the data arriving event
        /// </summary>
        int ReceivedBytesThreshold { get; set; }

        Handshake Handshake { get; set; }

        int WriteBufferSize { get; set; }

        /// <summary>
        /// Closes the serial port.
        /// </summary>
        void Close();

        /// <summary>
        /// Enables retrying writes after an I/O error, reopening the port if needed.
        /// </summary>
        ISerialPort EnableFaultRetry();

        /// <summary>
        /// Releases the port from a lower-priority instance holding it.
        /// </summary>
        void FreePort();

        /// <summary>
        /// Opens a new serial port connection
        /// </summary>
        void Open();

        /// <summary>
        /// Prevents this port from being freed by another instance.
        /// </summary>
        ISerialPort PreventFreeing();

        /// <summary>
        /// Sets the priority used when another instance asks to free the port.
        /// </summary>
        ISerialPort SetConnectPriority(ConnectPriority connectPriority);

        /// <summary>
        /// Sets the usage name reported for this port.
        /// </summary>
        ISerialPort WithUsage(string usageName);

        /// <summary>
        /// <para>Writes the specified bytes to the serial port.</para>
        /// </summary>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Write a string to the serial port
        /// </summary>
        /// <param name="text">The string to be written.</param>
        void Write(string text);


        /// <summary>
        /// Write a 'buffer' to the serial port
        /// </summary>
        /// <param name="data">The bytes to be written.</param>
        void Write(params byte[] data);

        string ReadExisting();
        string ReadLine();
        void DiscardOutBuffer();
        void DiscardInBuffer();
        void BaseStreamFlush();

        /// <summary>
        /// Occurs when data is received.
        /// </summary>
        event SHSerialDataReceivedEventHandler DataReceived;

        /// <summary>
        /// Occurs when error is received.
        /// </summary>
        event SHSerialErrorReceivedEventHandler ErrorReceived;

        /// <summary>
        /// Lists the machine's port names, whatever this port's state.
        /// </summary>
        string[] GetAllPortNames();

        int Read(byte[] buffer, int offset, int count);
        int ReadByte();
        void WriteLine(string text);
        /// <summary>
        /// Implementations may ignore the token.
        /// </summary>
        Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token);
        void LogExternalEvent(string eventName, string message);
        void LogSeparator();
        void TerminateLoggingSession();
        Task<int> ReadAsync(byte[] buffer, int offset, int count);
        void MarkNextBinaryDataKind(string kind, int dedupLevel);
    }
}
