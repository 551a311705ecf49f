using GSIReader.Fernbus.Models;
using GSIReader.Fernbus.Models.CurrentVehicle;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Log = TaltaZa.WoteverLog;

namespace GSIReader.Fernbus
{
    public class FernbusHelper
    {
        private static WebClient Client = new NoKeepAlivesWebClient();

        static FernbusHelper()
        {
            var serverUri = new Uri("http://127.0.0.1:37337");
            var servicePoint = ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:37337"));
            ServicePoint vehicleServicePoint = ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:37337/Vehicles/Current"));
            // Idle connections to the server are dropped after 1 s, connections are retired after
            // 10 s, and at most 10 are open at once.
            servicePoint.MaxIdleTime = 1000;
            servicePoint.ConnectionLeaseTimeout = 10000;
            servicePoint.ConnectionLimit = 10;
            HttpClient = new HttpClient();
            HttpClient.BaseAddress = serverUri;
        }

        public static HttpClient HttpClient { get; }

        /// <summary>
        /// WebClient variant that turns keep-alive off on its HTTP requests, so each request uses a
        /// new connection.
        /// </summary>
        public class NoKeepAlivesWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                if (request is HttpWebRequest)
                    ((HttpWebRequest)request).KeepAlive = false;
                return request;
            }
        }

        public static Vehicle GetVehicle()
        {
            return DeserializeObject<Vehicle>(GetString("/Vehicles/Current"));
        }

        public static World GetWorld()
        {
            return DeserializeObject<World>(GetString("/World"));
        }

        public static Player GetPlayer()
        {
            return JsonConvert.DeserializeObject<Player>(GetString("/Player"));
        }

        public static Mission GetMission()
        {
            return DeserializeObject<Mission>(GetString("/Mission"));
        }

        private static T DeserializeObject<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }

        private static byte[] crlf = Encoding.UTF8.GetBytes("\r\n");
        /// <summary>
        /// Every call opens and closes its own connection; a failure to connect, send or receive
        /// reaches the caller as an exception.
        /// </summary>
        private static string GetString(string path)
        {
           var ip = "127.0.0.1";
            var port = 37337;
            var ip_add = IPAddress.Parse(ip);
            var endpoint = new IPEndPoint(ip_add, port);
            var socket = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Stream,
                ProtocolType.Tcp
                );
            socket.Connect(endpoint);
            string message = $"GET {path} HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 0\r\nConnection: keep-alive\r\n\r\n";
            socket.Send(Encoding.ASCII.GetBytes(message));
            // Receive and Send calls after this point give up after 1 s with a SocketException.
            socket.ReceiveTimeout = 1000;
            socket.SendTimeout = 1000;

            try
            {
                var stay = true;
                string header = "";
                int dataLen = 0;
                byte[] data = new byte[0];
                while (stay)
                {
                    // Reading one byte at a time means no body bytes are consumed while searching
                    // for the blank line that ends the header.
                    byte[] h = new byte[1];
                    socket.Receive(h, 0, 1, SocketFlags.None);
                    header += Encoding.UTF8.GetString(h);
                    if (header.Contains("\r\n\r\n"))
                    {
                        // The case-sensitive pattern needs a CRLF before "Content-Length: " and
                        // another after the value; for "...\r\nContent-Length: 42\r\n..." it
                        // captures "42". Without such a header the capture is empty and int.Parse
                        // throws.
                        var regEx = new Regex("\\\r\nContent-Length: (.*?)\\\r\n");
                        dataLen = int.Parse(regEx.Match(header).Groups[1].ToString());
                        stay = false;
                        data = new byte[dataLen];
                        int received = 0;
                        // This loops because one Receive can return fewer bytes than requested; a
                        // return of 0 or less ends the loop early.
                        while (received < dataLen)
                        {
                            int read = socket.Receive(data, received, dataLen - received, SocketFlags.None);
                            if (read <= 0)
                                break;
                            received += read;
                        }
                    }
                    // A header that passes 1000 characters without a blank line aborts with an
                    // exception.
                    if (header.Length > 1000)
                    {
                        throw new Exception();
                    }
                }
                return Encoding.UTF8.GetString(data);
            }
            finally
            {
                try
                {
                    // Close(0) closes at once without lingering. Errors from closing are ignored
                    // so they do not replace the result or the exception already in flight.
                    socket.Close(0);
                }
                catch
                {
                }
            }
        }
    }
}
