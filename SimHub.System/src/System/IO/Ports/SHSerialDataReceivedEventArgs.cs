/*
 * Event arguments that carry the SerialData or SerialError code of a port event. Their
 * constructors are internal, so they are created inside this assembly, as SHSerialPortBase does.
 */
namespace System.IO.Ports
{
    /// <summary>
    /// Serial data received event arguments
    /// </summary>
    public class SHSerialDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Internal rather than private, so code in this assembly can read or set it directly.
        /// </summary>
        internal SerialData receiveType;

        public SerialData EventType
        {
            get
            {
                return receiveType;
            }
        }

        internal SHSerialDataReceivedEventArgs(SerialData eventCode)
        {
            receiveType = eventCode;
        }
    }

    /// <summary>
    /// Serial error received event arguments
    /// </summary>
    public class SHSerialErrorReceivedEventArgs : EventArgs
    {
        private SerialError errorType;

        public SerialError EventType
        {
            get
            {
                return errorType;
            }
        }

        internal SHSerialErrorReceivedEventArgs(SerialError eventCode)
        {
            errorType = eventCode;
        }
    }
}
