/*
 * Defines the JSON envelope exchanged with devices: msg holding cmd and data. Helpers build one
 * for sending and read one from a UDP socket.
 */
using Newtonsoft.Json;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Govee.Models
{
    public class GoveeMessage<T> : GoveeMessage
    {
        public Message<T> msg { get; set; }

        /// <summary>
        /// Left out of the JSON. Receive fills it from the sender of the datagram.
        /// </summary>
        [JsonIgnore]
        public IPEndPoint SourceEndpoint { get; set; }
    }
    public class GoveeMessage
    {
        public static GoveeMessage<U> Create<U>(string command, U data)
        {
            return new GoveeMessage<U>()
            {
                msg = new Message<U>()
                {
                    cmd = command,
                    data = data
                }
            };
        }

        public static GoveeMessage<T> Receive<T>(UdpClient client)
        {
            // Overrides any timeout the caller set. After one second with no datagram, Receive
            // throws a SocketException, which the scan loop treats as the end of the replies.
            client.Client.ReceiveTimeout = 1000;
            IPEndPoint myEndPoint = null;
            var response = Deserialize<T>( client.Receive(ref myEndPoint));
            response.SourceEndpoint = myEndPoint;
            return response;
        }
        private static GoveeMessage<T> Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<GoveeMessage<T>>(System.Text.Encoding.Default.GetString(data));
        }
    }

    public class Message<T>
    {
        public string cmd { get; set; }
        public T data { get; set; }
    }

    public class TopicRequest
    {
        public string account_topic { get; set; }
    }
}
