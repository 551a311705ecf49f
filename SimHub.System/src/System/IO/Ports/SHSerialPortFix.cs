//	There is a known bug in Microsoft .NET Framework. SerialPort keeps the internal stream open after SerialPort close. 
//	See https://github.com/dotnet/corefx/issues/31246 for details. SerialPortFix helps to avoid this bug. 

using System.Diagnostics;

namespace System.IO.Ports
{
    /// <summary>
    /// Keeps its own reference to BaseStream after Open, so the stream can be disposed even if the
    /// base class leaves it open after Close.
    /// </summary>
    public class SHSerialPortFix : SerialPort
    {
        private Stream internalSerialStream;

        ~SHSerialPortFix()
        {
            Dispose();
        }

        public SHSerialPortFix(string portName, int baudRate)
            : base(portName, baudRate)
        { }

        public SHSerialPortFix(string portName)
            : base(portName)
        { }

        /// <summary>
        /// "new" hides the base Open, so calls through a SerialPort-typed reference skip capturing
        /// the stream.
        /// </summary>
        public new void Open()
        {
            base.Open();
            internalSerialStream = BaseStream;
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            // When disposing an open port, the base dispose is expected to close the stream, so
            // the extra reference is dropped instead of being disposed twice.
            if (disposing && IsOpen)
            {
                internalSerialStream = null;
            }
            base.Dispose(disposing);
            try
            {
                // Errors from a stream that is already closed are ignored, because this also runs
                // from the finalizer.
                internalSerialStream?.Dispose();
            }
            catch { }
            internalSerialStream = null;
        }
    }
}
