using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace LanleLio.StandardDriver
{
    /// <summary>
    /// Queries of the standard serial protocol on an open port: each command is six 0xFF bytes then
    /// its ASCII name, and the device answers with one line.
    /// </summary>
    public class StandardSerialExtension
    {
        public StandardSerialExtension(SHSerialPort serialPort)
        {
            SerialPort = serialPort;
        }

        public SHSerialPort SerialPort { get; }

        private void WriteCommand(string command)
        {
            // Stale input is dropped first, so the next line read is the answer to this command.
            SerialPort.ReadExisting();
            SerialPort.Write(new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff }, 0, 6);
            var bytes = command.Select(i => (byte)i).ToArray();
            SerialPort.Write(bytes, 0, bytes.Length);
        }

        public string GetStringCommand(string command)
        {
            WriteCommand(command);
            return SerialPort.ReadLine();
        }

        /// <summary>
        /// Throws when the answer is not a plain integer.
        /// </summary>
        public int GetIntCommand(string command)
        {
            return int.Parse(GetStringCommand(command));
        }

        /// <summary>
        /// Ends whatever command the device may still be reading (its state is unknown on a freshly
        /// opened port) with a run of 0xFF bytes, waits for its answers and drops them.
        /// </summary>
        public void FlushInProgressCommands()
        {
            var filler = Enumerable.Repeat((byte)0xff, 64).ToArray();
            SerialPort.Write(filler, 0, filler.Length);
            Thread.Sleep(100);
            SerialPort.ReadExisting();
        }
    }
}
