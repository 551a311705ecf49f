/*
 * Hue streaming client whose constructor swaps the base class's private _localHueClient for a
 * LocalHueClientEx built from the same ip and keys.
 */
using Q42.HueApi.ColorConverters;
using Q42.HueApi.Interfaces;
using Q42.HueApi.Models;
using Q42.HueApi.Streaming.Exceptions;
using Q42.HueApi.Streaming.Models;
using System.Net.Sockets;
using Q42.HueApi.Streaming;

namespace SimHub.Plugins.SimuLight.HUE
{
    public class StreamingHueClientEx : StreamingHueClient
    {
        public StreamingHueClientEx(string ip, string appKey, string clientKey) : base(ip, appKey, clientKey)
        {
            // The field is looked up by name via reflection after the base constructor ran,
            // overwriting the instance it created.
            var _localHueClient = typeof(StreamingHueClient).GetField("_localHueClient", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            _localHueClient.SetValue(this, new LocalHueClientEx(ip, appKey, clientKey));
        }
    }
}
