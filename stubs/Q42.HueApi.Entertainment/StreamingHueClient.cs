// Stands in for Q42.HueApi.Streaming.StreamingHueClient: switches an entertainment group to streaming through the
// bridge's REST API and sends the lights' colours to the bridge's streaming port (UDP 2100) as "HueStream" v1
// frames (RGB, 16 bits a channel). The real client wraps the frames in DTLS keyed by the streaming key; that
// encryption is not rebuilt here, the frames go out plain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Q42.HueApi.Streaming.Exceptions;
using Q42.HueApi.Streaming.Models;

namespace Q42.HueApi.Streaming
{
    public class StreamingHueClient : IDisposable
    {
        public const int StreamingPort = 2100;

        private LocalHueClient _localHueClient;
        private readonly string host;
        private UdpClient udp;
        private byte sequence;

        public StreamingHueClient(string ip, string appKey, string clientKey)
        {
            host = ip.Split(':')[0];
            _localHueClient = new LocalHueClient(ip, appKey, clientKey);
        }

        public LocalHueClient LocalHueClient => _localHueClient;

        public async Task Connect(string groupId, bool simulator = false)
        {
            await _localHueClient.SetStreamingAsync(groupId).ConfigureAwait(false);
            udp = new UdpClient();
            udp.Connect(host, StreamingPort);
        }

        /// <summary>Sends one frame with the lights of the group (only the changed ones when asked).</summary>
        public void ManualUpdate(StreamingGroup group, bool onlySendDirtyStates = false)
        {
            if (udp == null)
            {
                throw new HueEntertainmentException("Not connected");
            }
            var lights = group.LightIds
                .Select(id => group.Layers.Select(l => l.First(i => i.Id == id)).LastOrDefault())
                .Where(l => l != null && (!onlySendDirtyStates || group.Layers.Any(layer => layer.First(i => i.Id == l.Id).State.IsDirty)))
                .ToList();
            foreach (var layer in group.Layers)
            {
                layer.ForEach(i => i.State.IsDirty = false);
            }
            if (lights.Count == 0)
            {
                return;
            }
            var frame = new List<byte>(Encoding.ASCII.GetBytes("HueStream")) { 1, 0, sequence++, 0, 0, 0, 0 };
            foreach (var light in lights)
            {
                var scale = light.State.Brightness * (1 - group.BrightnessFilter);
                frame.AddRange(new byte[] { 0, 0, light.Id });
                foreach (var channel in new[] { light.State.RGBColor.R, light.State.RGBColor.G, light.State.RGBColor.B })
                {
                    var value = (ushort)Math.Round(Math.Max(0, Math.Min(1, channel * scale)) * 0xFFFF);
                    frame.Add((byte)(value >> 8));
                    frame.Add((byte)value);
                }
            }
            udp.Send(frame.ToArray(), frame.Count);
        }

        public void Close()
        {
            udp?.Close();
            udp = null;
        }

        public void Dispose() => Close();
    }
}
