using GSIReader.Fernbus.Models.CurrentVehicle;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace GSIReader.Fernbus
{
    public class FernbusHelper
    {
        private static WebClient Client;

        public static HttpClient HttpClient { get; }

        static FernbusHelper()
        {
            Client = new NoKeepAlivesWebClient();

            Uri ENDPOINT = new Uri("http://127.0.0.1:37337");
            // Tunes the endpoint's connection pool: idle connections close after 1 s, connections
            // are recycled after 10 s, and at most 10 are open at once.
            var SP = ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:37337"));
            ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:37337/Vehicles/Current"));
            SP.MaxIdleTime = 1000;
            SP.ConnectionLeaseTimeout = 10000;
            SP.ConnectionLimit = 10;
            HttpClient = new System.Net.Http.HttpClient();
            HttpClient.BaseAddress = ENDPOINT;
        }
        /// <summary>
        /// WebClient that turns off keep-alive on every HTTP request, so each call uses a fresh
        /// connection.
        /// </summary>
        public class NoKeepAlivesWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                var req = base.GetWebRequest(address);

                // Non-HTTP requests are returned unchanged.
                if (req is HttpWebRequest)
                    ((HttpWebRequest)req).KeepAlive = false;

                return req;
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
        /// <summary>
        /// Deserializes directly; this has the same effect as the private DeserializeObject helper.
        /// </summary>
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

        private static string GetString(string path)
        {
            string ip = "127.0.0.1";
            int port = 37337;
            IPEndPoint ipEdp = new IPEndPoint(IPAddress.Parse(ip), port);

            System.Net.Sockets.Socket s = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            s.Connect(ipEdp);

            // HTTP/1.1 requires the Host header. Content-Length 0 marks an empty request body.
            var requestString = "GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 0\r\nConnection: keep-alive\r\n\r\n";
            s.Send(Encoding.ASCII.GetBytes(requestString));
            // The timeouts are set after the request is sent, so they govern the reads below. A
            // read waiting over 1000 ms throws, and the exception leaves GetString after the
            // socket is closed.
            s.ReceiveTimeout = 1000;
            s.SendTimeout = 1000;
            try
            {
                bool headerNotFound = true;
                string header = "";
                int length = 0;

                var body = new byte[0];
                while (headerNotFound)
                {
                    // One byte at a time, so no body bytes are consumed while the header is being
                    // read.
                    byte[] oneByte = new byte[1];
                    s.Receive(oneByte, 0, 1, System.Net.Sockets.SocketFlags.None);
                    header += Encoding.UTF8.GetString(oneByte);

                    if (header.Contains("\r\n\r\n"))
                    {
                        // The header name is matched case-sensitively after a CRLF. If the header
                        // is absent, the group is empty and int.Parse throws.
                        Regex re = new Regex(@"\r\nContent-Length: (.*?)\r\n");
                        length = int.Parse(re.Match(header).Groups[1].ToString());
                        headerNotFound = false;
                        body = new byte[length];
                        int received = 0;
                        // Receive may return fewer bytes than asked, so it loops. A read of 0 or
                        // less means the peer closed, and the loop stops early.
                        while (received < length)
                        {
                            int read = s.Receive(body, received, length - received, System.Net.Sockets.SocketFlags.None);
                            if (read <= 0) break;
                            received += read;
                        }
                    }
                    // Limits header size to 1000 characters by throwing.
                    if (header.Length > 1000) throw new Exception();
                }

                return Encoding.UTF8.GetString(body);
            }
            finally
            {
                // Close(0) closes immediately. Any error during close is swallowed so it cannot
                // replace the result or the original exception.
                try { s.Close(0); }
                catch { }
            }
        }
    }
}
