using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using SimHub.SHSerialPortRemote;
using Xunit;

namespace SimHub.Tests.SimHubSystem
{
    public class RemoteSerialPortTests
    {
        /// <summary>
        /// The service's port is a real SHSerialPort, and no serial device can be opened here, so
        /// the data path is not run: only the settings and the open error cross the wire.
        /// </summary>
        [Fact]
        public void RemotePortSettingsAndErrorsTravelThroughTheService()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var address = "net.tcp://127.0.0.1:" + tcpPort + "/SerialPortService";
            var host = new ServiceHost(typeof(SerialPortService));
            host.AddServiceEndpoint(typeof(ISerialPortService), WcfBindings.CreateFastTcpBinding(TimeSpan.FromSeconds(2)), address);
            host.Open();
            try
            {
                var remote = new RemoteSerialPort(address, 2000);
                remote.BaudRate = 57600;
                remote.PortName = "/dev/null-no-such-port";
                remote.Handshake = Handshake.RequestToSend;
                remote.WriteBufferSize = 8192;
                Assert.Equal(57600, remote.BaudRate);
                Assert.Equal("/dev/null-no-such-port", remote.PortName);
                Assert.Equal(Handshake.RequestToSend, remote.Handshake);
                Assert.Equal(8192, remote.WriteBufferSize);

                Assert.ThrowsAny<FaultException>(() => remote.Open());
                Assert.False(remote.IsOpen);
                // Not disposed: under Mono, closing a net.tcp duplex channel waits a full minute.
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
