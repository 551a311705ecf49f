/*
 * Shared base for ISerialPort implementations: subclasses drive the real port through the abstract
 * members and *Internal methods, while this class keeps process-wide records of which instance
 * holds which port name. Open registers the instance, by upper-cased name, in OpenedPorts and in
 * the weak-reference InstanceTracker; static FreePort and GetPortUsage read that tracker.
 * OpenAndTrackUsage also records the name for CanOpen. Close, Dispose and the finalizer undo these
 * records through RemoveTracks, and writes go through WithRetry once EnableFaultRetry was called.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System.IO.Ports
{
    public abstract class SHSerialPortBase : ISerialPort, IDisposable
    {
        /// <summary>
        /// Weak references let an abandoned port be collected, after which TryGetTarget fails and
        /// the name has no holder; Open replaces any entry, so the last opener of a name is the one
        /// found.
        /// </summary>
        private static ConcurrentDictionary<string, WeakReference<SHSerialPortBase>> InstanceTracker =
            new ConcurrentDictionary<string, WeakReference<SHSerialPortBase>>();
        private static readonly int[] _StandardBaudRates = { 300, 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 200000, 250000, 230400, 460800, 500000, 921600, 1500000 };
        /// <summary>
        /// OpenedPorts gets names opened by any instance; TrackedOpenedPorts gets only those opened
        /// through OpenAndTrackUsage. Each is locked on itself.
        /// </summary>
        private static HashSet<string> OpenedPorts = new HashSet<string>();
        private static HashSet<string> TrackedOpenedPorts = new HashSet<string>();

        public delegate void SerialPortErrorDelegate(ISerialPort sender, Exception ex, string message);
        public delegate void SerialPortEventDelegate(ISerialPort sender, string port);

        /// <summary>
        /// Runs a at most three times on IOException: once, again at once, then after closing and
        /// reopening the port. Each failure raises SerialPortRetryError, and if the last try fails
        /// the first exception is rethrown. Example: a write failing twice and then succeeding
        /// after the reopen returns normally after two error events.
        /// </summary>
        private void WithRetry(Action a)
        {
            try
            {
                a();
            }
            catch (IO.IOException e)
            {
                SerialPortRetryError?.Invoke(this, e, $"Error on serial port {PortName}, HResult : {e.HResult}, IsOpen {IsOpen}, retrying");
                try
                {
                    a();
                    return;
                }
                catch
                {
                    SerialPortRetryError?.Invoke(this, e, $"Error on serial port {PortName} during retry, HResult : {e.HResult}, IsOpen {IsOpen}");
                }

                try
                {
                    try { Close(); } catch { }
                    Open();
                    a();
                }
                catch
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Disposes the instance last registered for portName, in any letter case, only if it is
        /// alive, open, not marked by PreventFreeing and of strictly lower priority; errors from
        /// Dispose are swallowed. Example: a Normal holder is freed by a High request but not by a
        /// Normal one.
        /// </summary>
        public static void FreePort(string portName, ConnectPriority connectPriority)
        {
            WeakReference<SHSerialPortBase> wr;
            SHSerialPortBase instance;
            if (InstanceTracker.TryGetValue(portName.ToUpperInvariant(), out wr) && wr.TryGetTarget(out instance) && instance.IsOpen && !instance.FreeProof)
            {
                try
                {
                    if (instance.ConnectPriority < connectPriority)
                    {
                        instance.Dispose();
                    }
                }
                catch { };
            }
        }

        /// <summary>
        /// Returns null when no live, open instance is registered; Open uses the result to name the
        /// holder in access-denied errors.
        /// </summary>
        public static string GetPortUsage(string portName)
        {
            WeakReference<SHSerialPortBase> wr;
            SHSerialPortBase instance;
            if (InstanceTracker.TryGetValue(portName.ToUpperInvariant(), out wr) && wr.TryGetTarget(out instance) && instance.IsOpen)
            {
                try
                {
                    return instance.UsageName;
                }
                catch { };
            }

            return null;
        }

        /// <summary>
        /// Takes TrackedOpenedPorts and then OpenedPorts, the same order RemoveTracks uses; if Open
        /// throws, nothing is recorded.
        /// </summary>
        public void OpenAndTrackUsage()
        {
            lock (TrackedOpenedPorts)
            {
                Open();
                Tracked = true;
                TrackedOpenedPorts.Add(PortName.ToUpperInvariant());
            }
        }

        /// <summary>
        /// Owned is set by Open and Tracked by OpenAndTrackUsage; RemoveTracks clears each so every
        /// shared set is updated at most once per open.
        /// </summary>
        public bool Owned { get; private set; }
        public Diagnostics.StackTrace OwnedFrom { get; private set; }
        public bool Tracked { get; private set; }
        public bool FreeProof { get; private set; }
        public string UsageName { get; private set; }

        public ISerialPort WithUsage(string usageName)
        {
            UsageName = usageName;
            return this;
        }

        public ISerialPort SetUsage(string usageName)
        {
            UsageName = usageName;
            return this;
        }

        /// <summary>
        /// Affects only the Write overloads, which then go through WithRetry.
        /// </summary>
        public ISerialPort EnableFaultRetry()
        {
            AllowRetry = true;
            return this;
        }

        public ConnectPriority ConnectPriority { get; private set; } = ConnectPriority.Normal;

        public ISerialPort SetConnectPriority(ConnectPriority connectPriority)
        {
            ConnectPriority = connectPriority;
            return this;
        }

        /// <summary>
        /// Opens made with plain Open are not counted; the name is blocked only while a tracked
        /// instance has not closed or been disposed.
        /// </summary>
        public static bool CanOpen(string portName)
        {
            lock (TrackedOpenedPorts) return !TrackedOpenedPorts.Contains(portName.ToUpperInvariant());
        }

        public string[] GetAllPortNames()
        {
            return IO.Ports.SerialPort.GetPortNames();
        }

        public static int[] StandardBaudRates => _StandardBaudRates.ToArray();

        public bool ReservePort { get; set; }
        public bool AllowRetry { get; private set; }

        /// <summary>
        /// The OpenedPorts lock lets only one instance open at a time. SerialPortOpened and the
        /// bookkeeping run only after OpenInternal succeeds. An UnauthorizedAccessException is
        /// rethrown with the holder's usage name appended when GetPortUsage finds one.
        /// </summary>
        public void Open()
        {
            lock (OpenedPorts)
            {
                try
                {
                    OpenInternal();
                }
                catch (UnauthorizedAccessException e)
                {
                    var owner = GetPortUsage(PortName);
                    if (owner != null)
                        throw new UnauthorizedAccessException(e.Message + ", Used by " + owner);
                    throw;
                }
                SerialPortOpened?.Invoke(this, PortName);
                Owned = true;
                OpenedPorts.Add(PortName.ToUpperInvariant());
                InstanceTracker.AddOrUpdate(
                    PortName.ToUpperInvariant(),
                    key => new WeakReference<SHSerialPortBase>(this),
                    (key, old) => new WeakReference<SHSerialPortBase>(this));
            }
        }

        /// <summary>
        /// RemoveTracks runs in finally so the shared sets drop this port even if CloseInternal
        /// throws.
        /// </summary>
        public void Close()
        {
            try
            {
                CloseInternal();
            }
            finally
            {
                RemoveTracks();
            }
        }

        /// <summary>
        /// The lock on this keeps Close and Dispose from clearing the same flags at once; a null
        /// PortName falls back to an empty string.
        /// </summary>
        private void RemoveTracks()
        {
            lock (this)
            {
                lock (TrackedOpenedPorts)
                {
                    if (Tracked)
                    {
                        TrackedOpenedPorts.Remove(PortName?.ToUpperInvariant() ?? "");
                        Tracked = false;
                    }
                }
                
                lock (OpenedPorts)
                {
                    if (Owned)
                    {
                        OpenedPorts.Remove(PortName?.ToUpperInvariant()??"");
                        Owned = false;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so one subscription observes every port in the process.
        /// </summary>
        public static event SerialPortEventDelegate SerialPortClosed;
        public static event SerialPortEventDelegate SerialPortDisposed;
        public static event SerialPortEventDelegate SerialPortOpened;
        public static event SerialPortErrorDelegate SerialPortRetryError;

        public ISerialPort PreventFreeing()
        {
            FreeProof = true;
            return this;
        }

        public void Write(params byte[] data)
        {
            Write(data, 0, data.Length);
        }

        public void Write(string text)
        {
            if (!AllowRetry)
                WriteInternal(text);
            else
                WithRetry(() => WriteInternal(text));
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!AllowRetry)
                WriteInternal(buffer, offset, count);
            else
                WithRetry(() => WriteInternal(buffer, offset, count));
        }

        /// <summary>
        /// Closes no port itself: it only clears ReservePort and the bookkeeping and raises
        /// SerialPortDisposed. The finalizer and static FreePort also call it.
        /// </summary>
        public virtual void Dispose()
        {
            ReservePort = false;
            RemoveTracks();
            SerialPortDisposed?.Invoke(this, PortName);
        }

        public event SHSerialDataReceivedEventHandler DataReceived;

        public event SHSerialErrorReceivedEventHandler ErrorReceived;
        /// <summary>
        /// Internal so other types in this assembly can raise ErrorReceived; RaiseDataReceived is
        /// protected, for subclasses only.
        /// </summary>
        internal void RaiseArrorReceived(SerialError eventType)
        {
            ErrorReceived?.Invoke(this, new SHSerialErrorReceivedEventArgs(eventType));
        }

        protected void RaiseDataReceived(SerialData eventType)
        {
            DataReceived?.Invoke(this, new SHSerialDataReceivedEventArgs(eventType));
        }

        /// <summary>
        /// Any colon marks a remote name, so a local name such as COM3 stays local.
        /// </summary>
        public static bool IsRemotePort(string portName)
        {
            return portName.Contains(":");
        }

        /// <summary>
        /// Frees another instance registered under this name at a lower priority; the registered
        /// instance never frees itself, since its priority is never below its own.
        /// </summary>
        public void FreePort()
        {
            FreePort(PortName, ConnectPriority);
        }

        public abstract bool IsOpen { get; }
        public abstract int ReadTimeout { get; set; }
        public abstract string NewLine { get; set; }
        public abstract string PortName { get; set; }
        public abstract bool DtrEnable { get; set; }
        public abstract bool RtsEnable { get; set; }
        public abstract int BaudRate { get; set; }
        public abstract StopBits StopBits { get; set; }
        public abstract int DataBits { get; set; }
        public abstract Parity Parity { get; set; }
        public abstract int WriteTimeout { get; set; }
        public abstract int BytesToRead { get; }
        public abstract int ReceivedBytesThreshold { get; set; }
        public abstract Handshake Handshake { get; set; }
        public abstract int WriteBufferSize { get; set; }
        /// <summary>
        /// Runs Dispose, including subclass overrides, on the finalizer thread, so an abandoned
        /// port still leaves the shared sets.
        /// </summary>
        ~SHSerialPortBase()
        {
            Dispose();
        }

        public abstract void BaseStreamFlush();
        public abstract void DiscardInBuffer();
        public abstract void DiscardOutBuffer();
        public abstract string ReadExisting();
        public abstract string ReadLine();
        /// <summary>
        /// Open and Close wrap these with the shared bookkeeping.
        /// </summary>
        protected abstract void OpenInternal();
        protected abstract void CloseInternal();
        protected abstract void WriteInternal(byte[] buffer, int offset, int count);
        protected abstract void WriteInternal(string text);
        public abstract void WriteLine(string text);
        public abstract Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token);
        public abstract Task<int> ReadAsync(byte[] buffer, int offset, int count);
        public abstract int Read(byte[] buffer, int offset, int count);
        public abstract int ReadByte();
        public virtual void LogExternalEvent(string eventName, string message) { }
        public virtual void LogSeparator() { }
        public virtual void MarkNextBinaryDataKind(string kind, int dedupLevel) { }
        public virtual void TerminateLoggingSession() { }
    }
}
