using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SimHub.Plugins.Motion.Geometry.Common;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    public static class UDPClientExtensions
    {
        /// <summary>
        /// Sends the specified message to a remote IP address and port number.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="address">The IP Address of the remote host, in dot-decimal notation (i.e. "127.0.0.1")</param>
        /// <param name="port">The port number of the remote host.</param>
        /// <exception cref="ArgumentException"><c>ArgumentException</c>.</exception>
        /// <exception cref="SocketException">SocketException</exception>
        public static void SendString(this UdpClient client, string message, string address, int port)
        {
            var data = Encoding.ASCII.GetBytes(message);
            client.Send(data, data.Length, address, port);
        }
    }

    public class YawVRUDPProtocol
    {
        public static void SendPosition(UdpClient udpclient, double pitch, double roll, double yaw, YawVRStatus status)
        {
            byte[] buff = GetSetPositionBuffer(yaw, pitch, roll);
            // Positions always go to UDP port 50010 on the device address, one datagram per call.
            udpclient.Send(buff, buff.Length, status.YawDevice.IPAddress.ToString(), 50010);
        }

        private static byte[] GetSetPositionBuffer(double yaw, double pitch, double roll)
        {
            // Text frame like Y[010.500]P[-05.250]R[000.000], each angle wrapped first.
            string msg = "Y[" + FormatRotation(yaw) + "]P[" + FormatRotation(pitch) + "]R[" + FormatRotation(roll) + "]";
            return Encoding.UTF8.GetBytes(msg);
        }

        private static string FormatRotation(double f)
        {
            f = f.NormalizeAngleTo180();
            // Invariant culture keeps '.' as the decimal mark whatever the PC locale; the format
            // pads to three integer digits and three decimals.
            return f.ToString("000.000", CultureInfo.InvariantCulture);
        }

    }
}
