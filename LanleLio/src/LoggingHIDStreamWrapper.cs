/*
 * Decorates another IHIDStreamWrapper so every call is forwarded unchanged and recorded in a
 * HidLogContext, with a separator after each completed exchange. Reads are logged after the inner
 * read returns. Writes and feature writes are logged before the inner call runs, so outgoing data
 * appears in the log even when the call throws. Forwarded calls run inside LogAndRethrow under a
 * label, while the timeout properties pass straight through.
 */
using LanleLio;

namespace LanleLio
{
    public class LoggingHIDStreamWrapper : IHIDStreamWrapper
    {
        private readonly IHIDStreamWrapper _inner;
        private readonly HidLogContext _log;

        public LoggingHIDStreamWrapper(IHIDStreamWrapper inner, string deviceName, string customTag = null)
        {
            _inner = inner;
            _log = new HidLogContext(deviceName, customTag);
        }

        public void LogSeparator() => _log.LogSeparator();

        public int ReadTimeout
        {
            get => _inner.ReadTimeout;
            set => _inner.ReadTimeout = value;
        }
        public int WriteTimeout
        {
            get => _inner.WriteTimeout;
            set => _inner.WriteTimeout = value;
        }

        public void Close() => _log.LogAndRethrow("CLOSE", () =>
        {
            _log.LogExternalEvent("close", "Device closed");
            _inner.Close();
        });

        /// <summary>
        /// The log context is disposed last, after the inner stream and its dispose event.
        /// </summary>
        public void Dispose() { _log.LogAndRethrow("DISPOSE", () => { _log.LogExternalEvent("dispose", "Device disposed"); _inner.Dispose(); }); _log.Dispose(); }
        public byte[] Read(byte[] mockBytes)
        {
            return _log.LogAndRethrow("READ", () =>
            {
                var bytes = _inner.Read(mockBytes);
                _log.LogRead(bytes);
                _log.LogSeparator();
                return bytes;
            });
        }
        /// <summary>
        /// The buffer is logged both before and after the inner call, so its contents on both sides
        /// of the exchange are recorded.
        /// </summary>
        public void GetFeature(byte[] buffer, byte[] mockReply)
        {
            _log.LogAndRethrow("get feature", () =>
            {
                _log.LogGetFeatureWrite(buffer);
                _inner.GetFeature(buffer, mockReply);
                _log.LogGetFeatureRead(buffer);
                _log.LogSeparator();
            });
        }
        public void Write(byte[] buffer)
        {
            _log.LogWrite(buffer);
            _log.LogAndRethrow("WRITE", () => _inner.Write(buffer));
            _log.LogSeparator();
        }

        /// <summary>
        /// Logs only the count bytes starting at offset, matching what is passed on.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            _log.LogBinaryData("write", buffer, offset, count);
            _log.LogAndRethrow("WRITE", () => _inner.Write(buffer, offset, count));
            _log.LogSeparator();
        }
        public void SetFeature(byte[] buffer)
        {
            _log.LogBinaryData("write feature", buffer);
            _log.LogAndRethrow("write feature", () => _inner.SetFeature(buffer));
            _log.LogSeparator();
        }

        public void SetFeature(byte[] buffer, int offset, int count)
        {
            _log.LogBinaryData("write feature", buffer, offset, count);
            _log.LogAndRethrow("write feature", () => _inner.SetFeature(buffer, offset, count));
            _log.LogSeparator();
        }
    }
}
