/*
 * Adds HID-specific entries to a communication log that starts enabled. Each method records a
 * buffer under its own label (read, write, feature read or feature write). When the buffer is null
 * or empty, it logs an event marked no data instead of a binary dump.
 */
using System.IO.Ports;

namespace LanleLio
{
    public class HidLogContext : CommLogContext
    {
        public HidLogContext(string deviceName, string customTag = null)
            : base(startEnabledState: true, deviceName: deviceName, customTag: customTag)
        {
        }

        /// <summary>
        /// Null and empty buffers are treated alike, so a read that returned nothing still leaves a
        /// visible entry.
        /// </summary>
        public void LogRead(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                LogExternalEvent("read", "{no data}");
                return;
            }
            LogBinaryData("read", buffer);
        }
        public void LogGetFeatureRead(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                LogExternalEvent("getfeature read", "{no data}");
                return;
            }
            LogBinaryData("getfeature read", buffer);
        }
        public void LogGetFeatureWrite(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                LogExternalEvent("getfeature write", "{no data}");
                return;
            }
            LogBinaryData("getfeature write", buffer);
        }
        public void LogWrite(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                LogExternalEvent("write", "{no data}");
                return;
            }
            LogBinaryData("write", buffer);
        }
    }
}
