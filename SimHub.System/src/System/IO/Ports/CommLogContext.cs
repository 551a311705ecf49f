/*
 * Writes a per-device communication log: each instance opens one session file under Logs/CommLogs
 * when logging is enabled and something is first logged, and closes that session when logging is
 * disabled or the instance is disposed. Every logging method except LogPropertyChange first calls
 * EnsureStarted. EnsureStarted creates the AsyncSerialLogger, registers the instance with
 * CommLogContextRegistry and raises LogStarted with the file path. The logger, _started and the
 * registration change only under _lock. The text helpers pass payloads through Escape so that
 * control characters stay visible in the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace System.IO.Ports
{
    public class CommLogContext : IDisposable
    {
        /// <summary>
        /// Timestamp layout used in both the folder name and the file name, down to the
        /// millisecond, so sessions started in different milliseconds get distinct folders.
        /// </summary>
        const string LOGFILES_FILENAME_FORMAT = "yyyyMMdd_HHmmss_fff";

        private readonly object _lock = new object();

        public bool IsEnabled { get; set; }
        /// <summary>
        /// Assigned once per instance, so every read returns the same Guid.
        /// </summary>
        public Guid ContextId { get; } = Guid.NewGuid();
        private readonly string _deviceName;
        private readonly string _customTag;
        private AsyncSerialLogger _logger;
        private string _logFilePath;
        private bool _started = false; 

        public string LogFilePath => _logFilePath;
        public bool IsStarted => _started;
        public event Action<string> LogStarted;
        /// <summary>
        /// Set by the catch in EnsureStarted. Once it is true, EnsureStarted returns false on every
        /// later call, so a failed folder or file creation stops all logging for this instance
        /// instead of being retried on each call.
        /// </summary>
        bool allocationFailed = false;

        public CommLogContext(bool startEnabledState, string deviceName, string customTag = null)
        {
            IsEnabled = startEnabledState;
            _deviceName = deviceName;
            _customTag = customTag;
        }

        public bool EnsureStarted()
        {
            try
            {
                if (allocationFailed) return false;

                // Turning IsEnabled off disposes the logger and clears _started, so re-enabling
                // starts a new session.
                if (!IsEnabled)
                {
                    if (_logger != null)
                    {
                        lock (_lock)
                        {
                            _logger?.Dispose();
                            _logger = null;
                            if (_started)
                                CommLogContextRegistry.Unregister(this);
                            _started = false;
                        }
                    }
                    return false;
                }

                // Fast path without the lock. The check is repeated inside the lock, so two
                // threads racing past this point open only one session.
                if (_started) return true;

                lock (_lock)
                {
                    if (_started) return true; // Double-check
                    // Strips characters that are not wanted in a folder name; for example, the
                    // device name "COM3:" becomes "COM3".
                    string normalizedDevice = _deviceName.Replace(":", "").Replace("\\", "").Replace(" / ", "");
                    string timestamp = DateTime.Now.ToString(LOGFILES_FILENAME_FORMAT);
                    string suffix = !string.IsNullOrWhiteSpace(_customTag) ? "_" + _customTag : "";
                    // Gives a relative path of the form
                    // Logs/CommLogs/CommLog_<timestamp>_<device>_<tag>, resolved against the
                    // process's current directory. The tag part is left out when _customTag is
                    // null or whitespace.
                    string folderPath = Path.Combine("Logs", "CommLogs", "CommLog_" + timestamp + "_" + normalizedDevice + suffix);

                    // The folder must exist before the logger opens a file inside it. Any
                    // exception here or below lands in the catch and sets allocationFailed.
                    Directory.CreateDirectory(folderPath);
                    _logFilePath = Path.Combine(folderPath, $"CommLog_{timestamp}.log");

                    _logger = new AsyncSerialLogger(_logFilePath, true);
                    _logger.LogEvent("[LOG SESSION] Session started");
                    // Set only after the logger exists and the first line has been queued, so a
                    // caller that sees _started as true finds a logger in place.
                    _started = true;
                    CommLogContextRegistry.Register(this); ;
                    // Raised on the calling thread while _lock is held. LoggingSerialPort forwards
                    // this event as LogWriteStarted.
                    LogStarted?.Invoke(_logFilePath);
                    return true;
                }
            }
            catch
            {
                allocationFailed = true;
                return false;
            }
        }

        /// <summary>
        /// Does not call EnsureStarted, so a property change is written only while a session is
        /// already running; before that, the value is dropped. Example: BaudRate 9600 gives "[SET]
        /// BaudRate = 9600", and a null value gives "{null}".
        /// </summary>
        public void LogPropertyChange<T>(string name, T value)
        {
            var val = Escape(value?.ToString());
            _logger?.LogEvent($"[SET] {name} = {val}");
        }

        public void LogExternalEvent(string eventName, string message)
        {
            if (!EnsureStarted()) return;
            _logger?.LogEvent($"[{eventName?.ToUpper()}] {message}");
        }

        public void LogEvent(string eventName, string message)
        {
            if (!EnsureStarted()) return;
            _logger?.LogEvent($"[{eventName?.ToUpper()}] {message}");
        }

        public void LogSeparator()
        {
            if (!EnsureStarted()) return;
            _logger?.LogSeparator();
        }

        public void MarkNextBinaryDataKind(string kind, int dedupLevel)
        {
            if (!EnsureStarted()) return;
            _logger?.MarkNextBinaryDataKind(kind, dedupLevel);
        }

        public void LogBinaryData(string direction, byte[] buffer)
        {
            LogBinaryData(direction, buffer, 0, buffer != null ? buffer.Length : 0);
        }

        public void LogBinaryData(string direction, byte[] buffer, int offset, int count)
        {
            if (!EnsureStarted()) return;
            // A null buffer, a zero or negative count, or an offset past the end logs "{no data}"
            // instead of throwing. A count that runs past the buffer end is cut short by Take; for
            // example, offset 2 and count 10 on a 4-byte buffer log bytes 2 and 3.
            if (buffer == null || count <= 0 || offset >= buffer.Length)
            {
                _logger?.Log(direction, "{no data}");
                return;
            }
            var dataBytes = buffer.Skip(offset).Take(count).ToArray();
            _logger?.LogBytes(direction, dataBytes);
        }

        public void LogTextData(string direction, string text)
        {
            if (!EnsureStarted()) return;
            _logger?.Log(direction, Escape(text));
        }

        /// <summary>
        /// Examples: "   " becomes "{whitespace x 3}", "OK\r\n" becomes "OK{\r}{\n}", a bell
        /// character becomes "{0x07}", and '€' (U+20AC) becomes "{0x20AC}" because X2 sets only a
        /// minimum width. Only strings made entirely of spaces take the whitespace form; tabs and
        /// mixed strings go through the loop.
        /// </summary>
        public string Escape(string? value)
        {
            if (value == null)
                return "{null}";

            if (value == "")
                return "{no data}";

            // detect pure whitespace
            if (value.All(c => c == ' '))
                return $"{{whitespace x {value.Length}}}";

            StringBuilder sb = new StringBuilder();

            foreach (char c in value)
            {
                // Printable ASCII, from space through tilde, is copied unchanged.
                if (c >= 32 && c <= 126)
                {
                    sb.Append(c);
                }
                else if (c == '\n')
                {
                    sb.Append("{\\n}");
                }
                else if (c == '\r')
                {
                    sb.Append("{\\r}");
                }
                else if (c == '\t')
                {
                    sb.Append("{\\t}");
                }
                else
                {
                    sb.Append($"{{0x{((int)c):X2}}}");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The closing line is written before the logger is disposed, so it is the last line in the
        /// file. _logger and _started are cleared but IsEnabled is not, so a later logging call
        /// while enabled would open a new session.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _logger?.LogEvent("[LOG SESSION] Session terminated");
                CommLogContextRegistry.Unregister(this);
                _logger?.Dispose();
                _logger = null;
                _started = false;
            }
        }

        /// <summary>
        /// Logs the exception's full ToString text under the upper-cased tag "&lt;context&gt;
        /// ERROR" (for example, "open" gives "[OPEN ERROR]"). LogExternalEvent can itself start a
        /// session. The bare throw then rethrows the exception with its original stack trace; the
        /// two overloads below follow the same pattern.
        /// </summary>
        public void LogAndRethrow(string context, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                LogExternalEvent($"{context} ERROR", $"{ex}");
                throw;
            }
        }

        public T LogAndRethrow<T>(string context, Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                LogExternalEvent($"{context} ERROR", $"{ex}");
                throw;
            }
        }

        public async Task<T> LogAndRethrowAsync<T>(string context, Func<Task<T>> func)
        {
            try
            {
                return await func();
            }
            catch (Exception ex)
            {
                LogExternalEvent($"{context} ERROR", $"{ex}");
                throw;
            }
        }
    }
}
