/*
 * Provides two IUDPClient implementations: SHUdpClient is a UdpClient whose log hooks do nothing,
 * and LoggingUDPClient wraps another IUDPClient and records its traffic in a CommLogContext
 * session. Each send logs its bytes before handing them to the inner client, and an exception is
 * logged and then rethrown. Dispose and the finalizer both end the session, which writes the
 * termination marker.
 */
using System;
using System.Net.Sockets;

namespace System.IO.Ports
{
    /// <summary>
    /// Plain client with no-op log hooks, so it can stand where a LoggingUDPClient is expected.
    /// </summary>
    public class SHUdpClient : System.Net.Sockets.UdpClient, IUDPClient
    {
        public SHUdpClient(String hostname, int port) : base(hostname, port)
        {

        }

        public void LogSeparator() { }
        public void LogExternalEvent(string eventName, string message) { }
        public void MarkNextBinaryDataKind(string kind, int dedupLevel) { }
        /// <summary>
        /// Explicit mapping onto UdpClient.Send, which sends to the host and port given to the
        /// constructor.
        /// </summary>
        int IUDPClient.Send(byte[] dgram, int bytes) => Send(dgram, bytes);
    }

    public class LoggingUDPClient : IUDPClient
    {
        private readonly IUDPClient _inner;
        private readonly CommLogContext _logger;
        public void LogExternalEvent(string eventName, string message) => _logger.LogExternalEvent(eventName, message);

        public void MarkNextBinaryDataKind(string kind, int dedupLevel) =>
            _logger.MarkNextBinaryDataKind(kind, dedupLevel);
                
        public void Dispose()
        {
            try
            {
                _logger.LogAndRethrow("dispose", () =>
                {
                    _logger?.LogEvent("DISPOSE", "UDP Client has been disposed");
                    _inner.Dispose();
                });
            }
            finally
            {
                // Runs in finally so the session is closed even when disposing the inner client
                // throws.
                TerminateLoggingSession();
                // The session is already closed here, so the finalizer has nothing left to do.
                GC.SuppressFinalize(this);
            }
        }

        public int Send(byte[] buffer, int count)
        {
            return _logger.LogAndRethrow("send", () =>
            {
                // Logs the first count bytes before sending, so a send that throws still leaves
                // the attempted data in the log.
                _logger?.LogBinaryData("send", buffer, 0, count);
                var size = _inner.Send(buffer, count);
                return size;
            });
        }

        /// <summary>
        /// Finalizer closes the session so an undisposed client still gets its termination marker
        /// written.
        /// </summary>
        ~LoggingUDPClient()
        {
            TerminateLoggingSession();
        }

        public void TerminateLoggingSession() =>
            _logger?.Dispose();

        public event EventHandler<string>? LogWriteStarted;

        public LoggingUDPClient(IUDPClient inner, string name, string customTag = null)
        {
            _inner = inner;
            _logger = new CommLogContext(false, $"UDP_{name}", customTag);
            // Each time the context creates a log file, its path is raised as LogWriteStarted with
            // this client as sender.
            _logger.LogStarted += path => LogWriteStarted?.Invoke(this, path);
            // Unlike the serial port, enabled at once: a session starts on the first send.
            _logger.IsEnabled = true;
        }

        public void LogSeparator() => _logger.LogSeparator();

        public string LogFilePath => _logger.LogFilePath;

    }
}
