/*
 * Extends SerialPort so every open and dispose is announced through static events. Subscribers
 * therefore hear about all instances, not just one.
 */
using System.ComponentModel;
using System.IO;
using System.IO.Ports;

namespace TemplateFiller.Utilities
{
    public class SHSerialPort : SerialPort
    {
        public delegate void SerialPortEventDelegate(SHSerialPort sender, string port);

        /// <summary>
        /// Hides the base static so calls through SHSerialPort go through this wrapper.
        /// </summary>
        public static new string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public static event SerialPortEventDelegate SerialPortClosed;
        public static event SerialPortEventDelegate SerialPortDisposed;
        public static event SerialPortEventDelegate SerialPortOpened;
        /// <summary>
        /// BaseStream captured at Open, so it can still be disposed after the base class has torn
        /// the port down.
        /// </summary>
        private Stream internalSerialStream;

        public SHSerialPort(string portName, int baudRate) : base(portName, baudRate)
        {
        }

        public SHSerialPort(IContainer container) : base(container)
        {
        }

        public SHSerialPort()
        {
        }

        public SHSerialPort(string portName) : base(portName)
        {
        }

        public SHSerialPort(string portName, int baudRate, Parity parity) : base(portName, baudRate, parity)
        {
        }

        public SHSerialPort(string portName, int baudRate, Parity parity, int dataBits) : base(portName, baudRate,
            parity, dataBits)
        {
        }

        public SHSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits) : base(
            portName, baudRate, parity, dataBits, stopBits)
        {
        }

        /// <summary>
        /// Declared with new rather than override, so calling Open through a SerialPort-typed
        /// reference skips the stream capture and the SerialPortOpened event.
        /// </summary>
        public new void Open()
        {
            base.Open();
            this.internalSerialStream = BaseStream;
            SerialPortOpened?.Invoke(this, PortName);
        }

        protected override void Dispose(bool disposing)
        {
            // An open port raises SerialPortClosed and drops the stored stream, leaving its
            // cleanup to base.Dispose. A port that is already closed raises SerialPortDisposed
            // instead.
            if (disposing && IsOpen)
            {
                internalSerialStream = null;
                SerialPortClosed?.Invoke(this, PortName);
            }
            else if (disposing && !IsOpen)
            {
                SerialPortDisposed?.Invoke(this, PortName);
            }
            base.Dispose(disposing);
            try
            {
                // Reached with a stream only when the port was not open here, so a stream kept
                // from an earlier Open is disposed with any error ignored.
                internalSerialStream?.Dispose();
            }
            catch
            {

            }

            internalSerialStream = null;
        }
    }
}
