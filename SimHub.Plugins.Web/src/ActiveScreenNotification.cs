/*
 * Plain data shapes: a screen-change message whose two layer ids are left out of the JSON when
 * null, and a record of a connecting client's user agent, IP and id.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.Web
{
    class ActiveScreenNotification
    {
        public string ScreenId { get; set; }

        /// <summary>
        /// Null means no layer id is written at all, rather than a JSON null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ForegroundLayerId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string BackgroundLayerId { get; set; }
    }

    public class ClientConnected
    {
        public string UserAgent;
        public string ClientIp;
        public string ClientId;
    }
}
