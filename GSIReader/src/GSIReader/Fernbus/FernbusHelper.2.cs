using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using GSIReader.Fernbus.Models.CurrentVehicle;

namespace GSIReader.Fernbus
{
    public class FernbusHelper
    {
        /// <summary>
        /// Turns keep-alive off on each HttpWebRequest it creates, so the connection closes after
        /// each request.
        /// </summary>
        public class NoKeepAlivesWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                if (request is HttpWebRequest) ((HttpWebRequest)request).KeepAlive = false;
                return request;
            }
        }

        private static WebClient Client = new NoKeepAlivesWebClient();

        public static HttpClient HttpClient { get; }

        /// <summary>
        /// Tunes the connection pool for the local endpoint: idle connections are dropped after 1
        /// s, pooled connections are replaced after 10 s, and at most 10 run at once. HttpClient
        /// gets the same base address.
        /// </summary>
        static FernbusHelper()
        {
            Uri serverUri = new Uri("http://127.0.0.1:37337");
            ServicePoint s = ServicePointManager.FindServicePoint(serverUri);
            ServicePoint z = ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:37337/Vehicles/Current"));
            s.MaxIdleTime = 1000;
            s.ConnectionLeaseTimeout = 10000;
            s.ConnectionLimit = 10;

            HttpClient = new HttpClient();
            HttpClient.BaseAddress = serverUri;
        }

        public static Vehicle GetVehicle() => DeserializeObject<Vehicle>(GetString($"/Vehicles/Current"));

        public static World GetWorld() => DeserializeObject<World>(GetString($"/World"));

        public static Player GetPlayer() => JsonConvert.DeserializeObject<Player>(GetString($"/Player"));

        public static Mission GetMission() => DeserializeObject<Mission>(GetString($"/Mission"));

        private static byte[] crlf = Encoding.UTF8.GetBytes("\r\n");
        
        private static T DeserializeObject<T>(string data) => JsonConvert.DeserializeObject<T>(data);

        /// <summary>
        /// Blocking and synchronous. The finally block closes the socket on every path, with
        /// Close(0) dropping it at once and close errors ignored.
        /// </summary>
        private static string GetString(string path)
        {
            string host = "127.0.0.1";
            int port = 37337;
            
            var serverAddr = new IPEndPoint(IPAddress.Parse(host), port);

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            socket.Connect(serverAddr);

            string request = $"GET {path} HTTP/1.1\r\nHost: {host}\r\nContent-Length: 0\r\nConnection: keep-alive\r\n\r\n";
            socket.Send(Encoding.ASCII.GetBytes(request));
            // These timeouts are set after Send, so they govern the receives below: a read that
            // waits more than 1000 ms throws a SocketException.
            socket.ReceiveTimeout = 1000;
            socket.SendTimeout = 1000;
            try
            {
                bool readHeaders = true;
                string headerString = "";
                int contentLength = 0;
                byte[] result = new byte[] {};

                while (readHeaders)
                {
                    // Headers are read one byte at a time so that no body bytes are consumed
                    // before Content-Length is known.
                    byte[] headerb = new byte[1];
                    socket.Receive(headerb, 0, 1, SocketFlags.None);
                    headerString += Encoding.UTF8.GetString(headerb);

                    if (headerString.Contains("\r\n\r\n"))
                    {
                        // Example: "HTTP/1.1 200 OK\r\nContent-Length: 42\r\n\r\n" yields 42. The
                        // match is case-sensitive and needs a preceding CRLF. Without the header
                        // the group is empty and int.Parse throws.
                        Regex re = new Regex("\r\nContent-Length: (.*?)\r\n");

                        contentLength = int.Parse(re.Match(headerString).Groups[1].ToString());
                        readHeaders = false;
                        
                        result = new byte[contentLength];
                        int received = 0;
                        // Receive may return fewer bytes than requested, so it loops. If the peer
                        // closes early and 0 bytes arrive, the rest of result stays zero.
                        while (received < contentLength)
                        {
                            int read = socket.Receive(result, received, contentLength - received, SocketFlags.None);
                            if (read == 0) break;
                            received += read;
                        }
                    }
                    // Also checked on the pass that found the blank line, so a header block over
                    // 1000 characters throws after its body has been read.
                    if (headerString.Length > 1000)
                    {
                        throw new Exception();
                    }
                }

                return Encoding.UTF8.GetString(result);
            }
            finally
            {
                try
                {
                    socket.Close(0);
                }
                catch
                {
                    
                }
            }
        }
    }
}
