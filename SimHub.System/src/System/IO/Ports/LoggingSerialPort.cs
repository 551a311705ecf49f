/*
 * Wraps another ISerialPort, forwarding every call to it while recording the traffic in a
 * CommLogContext session. The context starts disabled. Open enables it, so the first logged call
 * after Open creates the session file, and Dispose or the finalizer ends the session. Reads and
 * writes are logged as escaped text or as bytes, and failures are logged and rethrown through
 * LogAndRethrow. Each write arms a 200 ms watchdog that logs a stall if the write has not returned
 * in time. Events from the inner port are re-raised with this wrapper as the sender, and
 * exceptions from handlers are logged and swallowed.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace System.IO.Ports
{
    public class LoggingSerialPort : ISerialPort
    {
        private readonly ISerialPort _inner;
        private readonly CommLogContext _logger;
        /// <summary>
        /// Token source for the current write's watchdog. Each new write replaces it, so only the
        /// most recent write is watched.
        /// </summary>
        private CancellationTokenSource? _writeWatchdogCts;

        /// <summary>
        /// Ends the logging session if the wrapper is collected without Dispose having been called;
        /// Dispose suppresses this finalizer.
        /// </summary>
        ~LoggingSerialPort()
        {
            TerminateLoggingSession();
        }

        public void TerminateLoggingSession() =>
            _logger?.Dispose();

        public bool IsOpen => _inner.IsOpen;
        public event EventHandler<string>? LogWriteStarted;

        private readonly TimeSpan _writeTimeout = TimeSpan.FromMilliseconds(200);

        public LoggingSerialPort(ISerialPort inner, string customTag)
        {
            _inner = inner;
            // Created disabled, so nothing is written until Open. Property changes made before
            // then are dropped, because LogPropertyChange does not start a session.
            _logger = new CommLogContext(false, inner.PortName, customTag);
            // Re-raises the session's file path with this wrapper as the sender.
            _logger.LogStarted += path => LogWriteStarted?.Invoke(this, path);
            _inner.DataReceived += (s, e) =>
            {
                try
                {
                    // The receipt is logged only when a handler is subscribed. An exception from a
                    // handler is logged and not passed back to the inner port's event source.
                    if (_dataReceived != null) _logger?.LogEvent("DATARECEIVED", "Event received");
                    _dataReceived?.Invoke(this, e);
                }
                catch (Exception ex)
                {
                    _logger?.LogEvent("DATARECEIVED HANDLER ERROR", $"{ex}");
                }
            };

            _inner.ErrorReceived += (s, e) =>
            {
                try
                {
                    // A logging failure here is ignored so that subscribers are still notified;
                    // exceptions from subscribers are logged and swallowed below.
                    _logger?.LogEvent("ERROR EVENT", $"Event type : {e.EventType}");
                }
                catch (Exception) { /* Ignore */ }

                try
                {
                    ErrorReceived?.Invoke(this, e);
                }
                catch (Exception ex)
                {
                    _logger?.LogEvent("ERROR HANDLER EXCEPTION", $"{ex}");
                }
            };
        }

        /// <summary>
        /// Cancels the previous watchdog, if any, and starts a 200 ms delay on a new token. The
        /// continuation runs on the thread pool whether the delay finished or was cancelled, and it
        /// logs only when the delay finished. The write methods cancel the watchdog in a finally
        /// block or in a continuation, so a write that returns within 200 ms leaves no entry.
        /// </summary>
        private void StartWriteWatchdog()
        {
            _writeWatchdogCts?.Cancel();
            _writeWatchdogCts = new CancellationTokenSource();
            var token = _writeWatchdogCts.Token;

            Task.Delay(_writeTimeout, token).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                {
                    _logger?.LogEvent("WRITE STALLED", "Write operation did not finish in a timely manner");
                }
            }, TaskScheduler.Default);
        }

        private void LogOpenSettings()
        {
            // Values are read through this wrapper's getters, which come from the inner port.
            // NewLine is escaped, so "\r\n" appears as "{\r}{\n}".
            _logger?.LogEvent("OPEN", $"Port={PortName}, Baud={BaudRate}, Parity={Parity}, StopBits={StopBits}, DataBits={DataBits},\r\nNewLine={_logger.Escape(NewLine)}, WriteTimeout={WriteTimeout}, ReadTimeOut={ReadTimeout}, DTR={DtrEnable}, RTS={RtsEnable}, Hanshake={Handshake}, ReceivedBytesThreshold={ReceivedBytesThreshold}");
        }

        public void Open()
        {
            // Logging is enabled before the open is attempted, so the settings and any open error
            // are the first lines of the session even when _inner.Open throws.
            _logger.IsEnabled = true;
            _logger.LogAndRethrow("open", () =>
            {
                LogOpenSettings();
                _inner.Open();
            });
        }

        public void Close()
        {
            // Logging stays enabled after Close, so the session file stays open and a later Open
            // continues in the same session.
            _logger.LogAndRethrow("close", () =>
            {
                _logger?.LogEvent("CLOSE", "Serial port has been closed");
                _inner.Close();
            });
        }

        public void Dispose()
        {
            // The finally block ends the logging session and suppresses the finalizer even when
            // the inner Dispose throws; that exception has already been logged and is rethrown.
            try
            {
                _logger.LogAndRethrow("dispose", () =>
                {
                    _logger?.LogEvent("DISPOSE", "Serial port has been disposed");
                    _inner.Dispose();
                });
            }
            finally
            {
                TerminateLoggingSession();
                GC.SuppressFinalize(this);
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _logger.LogAndRethrow("writebytes", () =>
            {
                // Bytes are logged before the write, so they appear in the log even if the write
                // fails or stalls.
                _logger?.LogBinaryData("writebytes", buffer, offset, count);
                StartWriteWatchdog();
                try { _inner.Write(buffer, offset, count); }
                finally { _writeWatchdogCts?.Cancel(); }
            });
        }

        public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            _logger.LogBinaryData("write", buffer, offset, count);
            StartWriteWatchdog();

            // The continuation cancels the watchdog, logs the first inner exception and returns
            // the antecedent task itself. Unwrap then gives the caller a task that ends the way
            // the original did: faulted, cancelled or completed. A cancellation leaves Exception
            // null, so it is not logged.
            return _inner.WriteAsync(buffer, offset, count, token)
                .ContinueWith(t =>
                {
                    _writeWatchdogCts?.Cancel();
                    if (t.Exception != null)
                    {
                        _logger?.LogEvent("WRITEASYNC ERROR", $"{t.Exception.InnerException}");
                    }
                    return t;
                }, TaskScheduler.Default).Unwrap();
        }

        public async Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            try
            {
                // Only the bytes actually read, starting at offset, are logged; a zero-byte read
                // writes nothing.
                int read = await _inner.ReadAsync(buffer, offset, count);
                if (read > 0)
                {
                    _logger.LogBinaryData("readasync", buffer, offset, read);
                }
                return read;
            }
            catch (Exception ex)
            {
                _logger?.LogEvent("READASYNC ERROR", $"{ex}");
                throw;
            }
        }

        public void Write(string text)
        {
            _logger.LogAndRethrow("write", () =>
            {
                _logger.LogTextData("write", text);
                StartWriteWatchdog();
                try { _inner.Write(text); }
                finally { _writeWatchdogCts?.Cancel(); }
            });
        }

        public void Write(params byte[] data) => Write(data, 0, data.Length);

        public void WriteLine(string text)
        {
            _logger.LogAndRethrow("writeline", () =>
            {
                // The inner port's NewLine is appended only in the log entry, so the entry shows
                // the text followed by the port's line terminator.
                _logger.LogTextData("writeline", text + _inner.NewLine);
                StartWriteWatchdog();
                try { _inner.WriteLine(text); }
                finally { _writeWatchdogCts?.Cancel(); }
            });
        }

        public string ReadLine()
        {
            return _logger.LogAndRethrow("readline", () =>
            {
                var result = _inner.ReadLine();
                // The returned string is left as the inner port gave it; only the log entry gets
                // NewLine appended.
                _logger.LogTextData("readline", result + _inner.NewLine);
                return result;
            });
        }

        public string ReadExisting()
        {
            return _logger.LogAndRethrow("readexisting", () =>
            {
                var result = _inner.ReadExisting();
                _logger.LogTextData("readexisting", result);
                return result;
            });
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _logger.LogAndRethrow("read", () =>
            {
                int bytesRead = _inner.Read(buffer, offset, count);
                if (bytesRead > 0)
                {
                    _logger.LogBinaryData("read", buffer, offset, bytesRead);
                }
                return bytesRead;
            });
        }

        public int ReadByte()
        {
            return _logger.LogAndRethrow("readbyte", () =>
            {
                var result = _inner.ReadByte();
                // -1 means no byte was read. Any other value is cast to byte and logged as a
                // one-byte buffer.
                if (result != -1)
                {
                    var b = (byte)result;
                    _logger.LogBinaryData("readbyte", new[] { b }, 0, 1);
                }
                return result;
            });
        }

        public void DiscardOutBuffer() => _inner.DiscardOutBuffer();
        public void DiscardInBuffer() => _inner.DiscardInBuffer();
        public void BaseStreamFlush() => _inner.BaseStreamFlush();
        public string[] GetAllPortNames() => _inner.GetAllPortNames();

        /// <summary>
        /// Holds the wrapper's own subscribers; the handler installed on the inner port in the
        /// constructor invokes them.
        /// </summary>
        private SHSerialDataReceivedEventHandler? _dataReceived;

        public event SHSerialDataReceivedEventHandler DataReceived
        {
            add
            {
                // Subscribing and unsubscribing are logged, which starts the session if logging is
                // already enabled.
                _dataReceived += value;
                _logger?.LogEvent("DATARECEIVED", "handler subscribed");
            }
            remove
            {
                _dataReceived -= value;
                _logger?.LogEvent("DATARECEIVED", "handler unsubscribed");
            }
        }
        public event SHSerialErrorReceivedEventHandler? ErrorReceived;

        /// <summary>
        /// Each setter applies the value to the inner port first, then logs it with
        /// LogPropertyChange, which writes only while a session is running. The getters read
        /// straight from the inner port.
        /// </summary>
        public int ReadTimeout { get => _inner.ReadTimeout; set { _inner.ReadTimeout = value; _logger.LogPropertyChange(nameof(ReadTimeout), value); } }
        public string NewLine { get => _inner.NewLine; set { _inner.NewLine = value; _logger.LogPropertyChange(nameof(NewLine), value); } }
        public string PortName { get => _inner.PortName; set { _inner.PortName = value; _logger.LogPropertyChange(nameof(PortName), value); } }
        public bool DtrEnable { get => _inner.DtrEnable; set { _inner.DtrEnable = value; _logger.LogPropertyChange(nameof(DtrEnable), value); } }
        public bool RtsEnable { get => _inner.RtsEnable; set { _inner.RtsEnable = value; _logger.LogPropertyChange(nameof(RtsEnable), value); } }
        public int BaudRate { get => _inner.BaudRate; set { _inner.BaudRate = value; _logger.LogPropertyChange(nameof(BaudRate), value); } }
        public StopBits StopBits { get => _inner.StopBits; set { _inner.StopBits = value; _logger.LogPropertyChange(nameof(StopBits), value); } }
        public int DataBits { get => _inner.DataBits; set { _inner.DataBits = value; _logger.LogPropertyChange(nameof(DataBits), value); } }
        public Parity Parity { get => _inner.Parity; set { _inner.Parity = value; _logger.LogPropertyChange(nameof(Parity), value); } }
        public int WriteTimeout { get => _inner.WriteTimeout; set { _inner.WriteTimeout = value; _logger.LogPropertyChange(nameof(WriteTimeout), value); } }
        public int ReceivedBytesThreshold { get => _inner.ReceivedBytesThreshold; set { _inner.ReceivedBytesThreshold = value; _logger.LogPropertyChange(nameof(ReceivedBytesThreshold), value); } }
        public Handshake Handshake { get => _inner.Handshake; set { _inner.Handshake = value; _logger.LogPropertyChange(nameof(Handshake), value); } }
        public int WriteBufferSize { get => _inner.WriteBufferSize; set { _inner.WriteBufferSize = value; _logger.LogPropertyChange(nameof(WriteBufferSize), value); } }
        public int BytesToRead => _inner.BytesToRead;

        /// <summary>
        /// These fluent calls return the wrapper, not the inner port, so calls chained on the
        /// result still pass through logging.
        /// </summary>
        public ISerialPort EnableFaultRetry() { _inner.EnableFaultRetry(); return this; }

        public ISerialPort PreventFreeing() { _inner.PreventFreeing(); return this; }

        public void FreePort() { _inner.FreePort(); }

        public ISerialPort SetConnectPriority(ConnectPriority connectPriority) { _inner.SetConnectPriority(connectPriority); return this; }

        public ISerialPort WithUsage(string usageName) { _inner.WithUsage(usageName); return this; }
        /// <summary>
        /// Let outside code add its own events, data-kind markers and separators to this port's
        /// session file.
        /// </summary>
        public void LogExternalEvent(string eventName, string message) => _logger.LogExternalEvent(eventName, message);

        public void MarkNextBinaryDataKind(string kind, int dedupLevel) =>
            _logger.MarkNextBinaryDataKind(kind, dedupLevel);

        public void LogSeparator() => _logger.LogSeparator();
        public string LogFilePath => _logger.LogFilePath;
    }
}
