using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Xunit;

namespace SimHub.Tests.SimHubSystem
{
    public class SerialPortTests
    {
        [Fact]
        public void LoggingPortPassesTheStreamBothWaysAndLogsIt()
        {
            var device = new DevicePort();
            var port = new LoggingSerialPort(device, "test");
            object sender = null;
            // The event's sender must be the logging wrapper, not the wrapped device.
            port.DataReceived += (s, e) => sender = s;
            port.Open();
            port.Write(new byte[] { 0x0A, 0x14, 0xFF }, 0, 3);
            Assert.Equal(new byte[] { 0x0A, 0x14, 0xFF }, device.Receive(3));

            device.Send(0x41, 0x42);
            var buffer = new byte[8];
            Assert.Equal(2, port.Read(buffer, 0, 8));
            Assert.Equal(new byte[] { 0x41, 0x42 }, buffer.Take(2).ToArray());
            Assert.Same(port, sender);

            port.Close();
            // The log files are read only after the session has ended.
            port.TerminateLoggingSession();
            var folder = Path.GetDirectoryName(port.LogFilePath);
            try
            {
                // The log may be split across several files; sorting by name keeps their order
                // before joining them.
                var log = string.Concat(Directory.GetFiles(folder, "*.log").OrderBy(f => f).Select(File.ReadAllText));
                Assert.Contains("[OPEN] Port=" + device.PortName, log);
                Assert.Contains("[WRITEBYTES]0A 14 FF", log);
                Assert.Contains("[READ]41 42", log);
                Assert.Contains("[CLOSE]", log);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DisposingTheLoggingPortEndsItsLogSession()
        {
            var port = new LoggingSerialPort(new DevicePort(), "test");
            port.Open();
            port.Dispose();
            var folder = Path.GetDirectoryName(port.LogFilePath);
            try
            {
                var log = string.Concat(Directory.GetFiles(folder, "*.log").OrderBy(f => f).Select(File.ReadAllText));
                Assert.Contains("[LOG SESSION] Session terminated", log);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FaultRetryRewritesAfterAnIOErrorOnlyWhenEnabled()
        {
            var device = new DevicePort();
            device.Open();
            // Without fault retry, one failed write throws an IOException.
            device.FailNextWrites = 1;
            Assert.Throws<IOException>(() => device.Write(1, 2));

            device.EnableFaultRetry();
            // With fault retry on, two failed writes in a row still end with the bytes delivered
            // and the port open.
            device.FailNextWrites = 2;
            device.Write(3, 4);
            Assert.Equal(new byte[] { 3, 4 }, device.Receive(2));
            Assert.True(device.IsOpen);
            device.Dispose();
        }

        [Fact]
        public void FreePortDisposesOnlyALowerPriorityHolderThatAllowsIt()
        {
            var holder = new DevicePort();
            holder.SetConnectPriority(ConnectPriority.Normal);
            holder.Open();

            // An equal priority does not free the port.
            SHSerialPortBase.FreePort(holder.PortName, ConnectPriority.Normal);
            Assert.True(holder.IsOpen);

            // Once freeing is prevented, even Highest leaves the holder open.
            holder.PreventFreeing();
            SHSerialPortBase.FreePort(holder.PortName, ConnectPriority.Highest);
            Assert.True(holder.IsOpen);

            var other = new DevicePort();
            // A second, Low-priority port on the same name reports its usage. High then outranks
            // it, so it is closed.
            other.SetConnectPriority(ConnectPriority.Low).WithUsage("dash");
            other.PortName = holder.PortName;
            other.Open();
            Assert.Equal("dash", SHSerialPortBase.GetPortUsage(holder.PortName));
            SHSerialPortBase.FreePort(holder.PortName, ConnectPriority.High);
            Assert.False(other.IsOpen);
            holder.Dispose();
        }
    }
}
