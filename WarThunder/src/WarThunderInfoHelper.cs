/*
 * Fetches the game's local JSON telemetry with a hand-built HTTP GET and deserializes the body
 * with Newtonsoft.Json. Each GetState or GetIndicators call opens a new TCP connection to Address
 * and Port, sends the request, reads the whole response and strips the headers. State properties
 * are skipped by the serializer. Every key instead lands in _additionalData, which OnDeserialized
 * hands to JsonConverter.Fill; each property carries a JsonDict tag naming its key.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace WarThunder
{
	public class WTData
	{
		public State State { get; set; }
		public Indicators Indicators { get; set; }
		/// <summary>
		/// Set by the reader from altitude_10k, not from JSON.
		/// </summary>
		public double AltitudeMeter { get; internal set; }
	}

	public class State
	{
		[Newtonsoft.Json.JsonExtensionData]
		private System.Collections.Generic.IDictionary<string, Newtonsoft.Json.Linq.JToken> _additionalData;

		[System.Runtime.Serialization.OnDeserialized]
		private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			ACToolsUtilities.Serialisation.JsonConverter.Fill<WarThunder.State>(this, _additionalData);
		}

		[Newtonsoft.Json.JsonIgnore]
		[ACToolsUtilities.Serialisation.JsonDict("valid")]
		public bool Valid { get; set; }
			
		[Newtonsoft.Json.JsonIgnore]
		[ACToolsUtilities.Serialisation.JsonDict("aileron, %")]
		public double Aileron { get; set; }
			
		[Newtonsoft.Json.JsonIgnore]
		[ACToolsUtilities.Serialisation.JsonDict("RPM throttle 1, %")]
		public double RPMthrottle1 { get; set; }

		[Newtonsoft.Json.JsonIgnore]
		[ACToolsUtilities.Serialisation.JsonDict("RPM 1")]
		public double RPM1 { get; set; }
			
		[Newtonsoft.Json.JsonIgnore]
		[ACToolsUtilities.Serialisation.JsonDict("RPM 2")]
		public double RPM2 { get; set; }
			
		[Newtonsoft.Json.JsonIgnore]
		[ACToolsUtilities.Serialisation.JsonDict("throttle 1, %")]
		public double Throttle1 { get; set; }

		[Newtonsoft.Json.JsonIgnore]
		[ACToolsUtilities.Serialisation.JsonDict("TAS, km/h")]
		public double TAS { get; set; }

		[Newtonsoft.Json.JsonIgnore]
		[ACToolsUtilities.Serialisation.JsonDict("IAS, km/h")]
		public double IAS { get; set; }
	}

	public class WarThunderInfoHelper
	{
		private const string baseUrl = "http://127.0.0.1:8111/";

		/// <summary>
		/// Where the game's local web interface answers (baseUrl's host and port).
		/// </summary>
		public static string Address { get; set; } = "127.0.0.1";
		public static int Port { get; set; } = 8111;
		
		public static Indicators GetIndicators()
		{
			return JsonConvert.DeserializeObject<Indicators>(GetString("/indicators"));
		}

		public static State GetState()
		{
			return JsonConvert.DeserializeObject<State>(GetString("/state"));
		}
		
		private static byte[] crlf = Encoding.UTF8.GetBytes("\r\n");

		private static string GetString(string path)
		{
			string ipAddress = Address;
			int port = Port;

			IPEndPoint endPoint = new IPEndPoint(
				IPAddress.Parse(ipAddress),
				port
			);

			Socket socket = new Socket(
				AddressFamily.InterNetwork,	// IPv4
				SocketType.Stream,		// Stream-based
				ProtocolType.Tcp		// TCP/IP
			);

			string httpRequest =
				"GET " + path + " HTTP/1.1\r\n" +
				"Host: 127.0.0.1\r\n" +
				"Content-Length: 0\r\n" +
				"Connection: keep-alive\r\n";

			// Connect and send failures are not caught here and reach the caller.
			socket.Connect(endPoint);

			try
			{
				socket.Send(Encoding.UTF8.GetBytes(httpRequest));
				// This CRLF adds the empty line that ends the request headers.
				socket.Send(crlf);

				using (NetworkStream networkStream = new NetworkStream(socket))
				using (MemoryStream ms = new MemoryStream())
				{
					// CopyTo returns only when the server ends the stream, so the call waits for
					// the whole response.
					networkStream.CopyTo(ms);

					ms.Position = 0;

					string response = Encoding.ASCII.GetString(ms.ToArray());

					// The body follows the first blank line; without one the method falls through
					// and returns null.
					int header_end = response.IndexOf("\r\n\r\n");
					if (header_end >= 0)
						return response.Substring(header_end + 4);
				}
			}
			finally
			{
				// Close(0) drops the connection at once; errors while closing are swallowed so
				// they cannot replace the result or an earlier exception.
				try { socket.Close(0); } catch { }
			}

			return null;
		}
	}
}
