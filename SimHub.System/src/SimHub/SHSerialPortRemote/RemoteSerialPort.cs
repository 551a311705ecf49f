/*
 * Exposes a serial port whose real port lives in another process, reached over a duplex WCF
 * channel. The constructor opens the channel, asks the service to create a port, receives a Guid
 * handle for it, and then subscribes this object for callbacks. Every later property and method
 * forwards to the service with that handle, so each access is a remote round trip. Data and error
 * notifications come back through the callback interface and are raised as local events only when
 * their handle matches. Dispose unsubscribes, closes the remote port, and then shuts down the
 * channel and the factory.
 */
using System;
using System.IO.Ports;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

namespace SimHub.SHSerialPortRemote
{
    /// <summary>
    /// Callbacks may run concurrently on WCF worker threads rather than a captured context, so
    /// event handlers must not assume a particular thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class RemoteSerialPort : ISerialPort, IDisposable, ISerialPortCallback
    {
        private readonly ISerialPortService _svc;
        /// <summary>
        /// Identifies this client's port on the service; every call passes it, and callbacks that
        /// carry any other handle are ignored.
        /// </summary>
        private readonly Guid _handle;
        /// <summary>
        /// Kept so that Dispose can close the factory that owns the channel.
        /// </summary>
        private readonly DuplexChannelFactory<ISerialPortService> _factory;

        public event SHSerialDataReceivedEventHandler DataReceived;

        public event SHSerialErrorReceivedEventHandler ErrorReceived;

        public RemoteSerialPort(string serviceUri, double connectTimeout)
        {
            // Wrapping this object lets the service call back into its ISerialPortCallback methods
            // over the same channel.
            var ctx = new InstanceContext(this);
            Binding b = WcfBindings.CreateFastTcpBinding(TimeSpan.FromMilliseconds(connectTimeout));
            _factory = new DuplexChannelFactory<ISerialPortService>(ctx, b, new EndpointAddress(serviceUri));

            var chn = (ICommunicationObject)(_factory.CreateChannel());
            // connectTimeout is in milliseconds and bounds both the binding and the open, so 5000
            // allows five seconds for each.
            chn.Open(TimeSpan.FromMilliseconds(connectTimeout));
            _svc = (ISerialPortService)chn;
            // The handle must exist before Subscribe, which registers callbacks for that specific
            // port.
            _handle = _svc.CreateSerialPort();
            _svc.Subscribe(_handle);
        }

        /// <summary>
        /// Binds the stored handle to a service getter or setter, so each property below is one
        /// remote call.
        /// </summary>
        private T Get<T>(Func<Guid, T> fn) => fn(_handle);

        private void Set<T>(Action<Guid, T> fn, T v) => fn(_handle, v);

        public bool IsOpen => Get(_svc.GetIsOpen);

        public int ReadTimeout { get => Get(_svc.GetReadTimeout); set => Set(_svc.SetReadTimeout, value); }

        public string NewLine { get => Get(_svc.GetNewLine); set => Set(_svc.SetNewLine, value); }

        public string PortName { get => Get(_svc.GetPortName); set => Set(_svc.SetPortName, value); }

        public bool DtrEnable { get => Get(_svc.GetDtrEnable); set => Set(_svc.SetDtrEnable, value); }

        public bool RtsEnable { get => Get(_svc.GetRtsEnable); set => Set(_svc.SetRtsEnable, value); }

        public int BaudRate { get => Get(_svc.GetBaudRate); set => Set(_svc.SetBaudRate, value); }

        public StopBits StopBits { get => Get(_svc.GetStopBits); set => Set(_svc.SetStopBits, value); }

        public int DataBits { get => Get(_svc.GetDataBits); set => Set(_svc.SetDataBits, value); }

        public Parity Parity { get => Get(_svc.GetParity); set => Set(_svc.SetParity, value); }

        public int WriteTimeout { get => Get(_svc.GetWriteTimeout); set => Set(_svc.SetWriteTimeout, value); }

        public int BytesToRead => Get(_svc.GetBytesToRead);

        public int ReceivedBytesThreshold { get => Get(_svc.GetReceivedBytesThreshold); set => Set(_svc.SetReceivedBytesThreshold, value); }

        public Handshake Handshake { get => Get(_svc.GetHandshake); set => Set(_svc.SetHandshake, value); }

        public int WriteBufferSize { get => Get(_svc.GetWriteBufferSize); set => Set(_svc.SetWriteBufferSize, value); }

        public void Close() => _svc.Close(_handle);

        public ISerialPort EnableFaultRetry()
        {
            _svc.EnableFaultRetry(_handle);
            return this;
        }

        public void FreePort() => _svc.FreePort(_handle);

        public void Open() => _svc.Open(_handle);

        public ISerialPort PreventFreeing()
        {
            _svc.PreventFreeing(_handle);
            return this;
        }

        public ISerialPort SetConnectPriority(ConnectPriority p)
        {
            _svc.SetConnectPriority(_handle, p);
            return this;
        }

        public ISerialPort WithUsage(string u)
        {
            _svc.WithUsage(_handle, u);
            return this;
        }

        public void Write(byte[] b, int o, int c) => _svc.WriteBytes(_handle, b, o, c);

        public void Write(string t) => _svc.WriteString(_handle, t);

        public void Write(params byte[] d) => _svc.WriteData(_handle, d);

        public void WriteLine(string t) => _svc.WriteLine(_handle, t);

        /// <summary>
        /// Runs the blocking remote write on the thread pool.
        /// </summary>
        public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token) => Task.Run(() => Write(buffer, offset, count));

        public string ReadExisting() => _svc.ReadExisting(_handle);

        public string ReadLine() => _svc.ReadLine(_handle);

        /// <summary>
        /// The array travels by ref because a remote call cannot fill the caller's array in place;
        /// if a different array comes back, only the read range is copied, so with offset 4 and
        /// read 10, elements 4 through 13 of buffer are overwritten.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            var b = buffer;
            int read = _svc.Read(_handle, ref b, offset, count);
            if (!ReferenceEquals(b, buffer) && read > 0)
                Array.Copy(b, offset, buffer, offset, read);
            return read;
        }

        public int ReadByte() => _svc.ReadByte(_handle);

        public Task<int> ReadAsync(byte[] buffer, int offset, int count) => Task.Run(() => Read(buffer, offset, count));

        public void DiscardOutBuffer() => _svc.DiscardOutBuffer(_handle);

        public void DiscardInBuffer() => _svc.DiscardInBuffer(_handle);

        public void BaseStreamFlush() => _svc.BaseStreamFlush(_handle);

        public string[] GetAllPortNames() => _svc.GetAllPortNames(_handle);

        /// <summary>
        /// The remote port keeps no log of its own, like SHSerialPortBase.
        /// </summary>
        public void LogExternalEvent(string eventName, string message) { }

        public void LogSeparator() { }

        public void MarkNextBinaryDataKind(string kind, int dedupLevel) { }

        public void TerminateLoggingSession() { }

        /// <summary>
        /// Subscribers receive null event arguments; they must call BytesToRead or a read method to
        /// fetch the data.
        /// </summary>
        void ISerialPortCallback.DataReceived(Guid handle)
        {
            if (handle == _handle)
            {
                DataReceived?.Invoke(this, null);
            }
        }

        void ISerialPortCallback.ErrorReceived(Guid handle, SerialError error)
        {
            if (handle == _handle)
            {
                ErrorReceived?.Invoke(this, new SHSerialErrorReceivedEventArgs(error));
            }
        }

        public void Dispose()
        {
            // Each remote step sits in its own try, so a faulted service or an already closed port
            // still lets the channel and factory be closed.
            try { _svc.Unsubscribe(_handle); } catch { }
            try { _svc.Close(_handle); } catch { }
            ((ICommunicationObject)_svc)?.Close();
            _factory?.Close();
        }
    }
}
