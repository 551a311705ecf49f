// Stands in for Q42.HueApi.LocalHueClient: the bridge's REST API over HTTP (http://<ip>/api/<user>/...), with the
// calls the parts make: register (link button), lights, entertainment groups and their streaming switch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Q42.HueApi.Models;
using Q42.HueApi.Models.Bridge;
using Q42.HueApi.Models.Groups;
using Q42.HueApi.StatusCodes;

namespace Q42.HueApi
{
    public class LocalHueClient
    {
        private readonly string ip;
        private string appKey;

        public LocalHueClient(string ip)
        {
            this.ip = ip;
        }

        public LocalHueClient(string ip, string appKey, string clientKey) : this(ip)
        {
            Initialize(appKey);
            StreamingClientKey = clientKey;
        }

        public bool UseHttps { get; set; }

        public string StreamingClientKey { get; }

        /// <summary>The bridge address, which may carry a port ("host:port").</summary>
        public string Ip => ip;

        protected string ApiBase => $"{(UseHttps ? "https" : "http")}://{ip}/api/{appKey}/";

        public void Initialize(string appKey)
        {
            this.appKey = appKey;
        }

        public virtual Task<HttpClient> GetHttpClient() => Task.FromResult(new HttpClient());

        /// <summary>Asks the bridge for a user (and a streaming key); the bridge refuses until its link button is pressed.</summary>
        public async Task<RegisterEntertainmentResult> RegisterAsync(string applicationName, string deviceName, bool generateClientKey)
        {
            var body = new JObject { ["devicetype"] = applicationName + "#" + deviceName };
            if (generateClientKey)
            {
                body["generateclientkey"] = true;
            }
            var answer = await SendAsync(HttpMethod.Post, $"{(UseHttps ? "https" : "http")}://{ip}/api", body).ConfigureAwait(false);
            var result = answer.First["success"].ToObject<RegisterEntertainmentResult>();
            Initialize(result.Username);
            return result;
        }

        /// <summary>The lights of the bridge, or null when the bridge refuses the user.</summary>
        public async Task<IEnumerable<Light>> GetLightsAsync()
        {
            var token = await GetAsync("lights").ConfigureAwait(false);
            if (!(token is JObject lights))
            {
                return null;
            }
            return lights.Properties().Select(p => { var l = p.Value.ToObject<Light>(); l.Id = p.Name; return l; }).ToList();
        }

        public async Task<IReadOnlyList<Group>> GetEntertainmentGroups()
        {
            var token = await GetAsync("groups").ConfigureAwait(false);
            if (!(token is JObject groups))
            {
                throw new HueException(Errors(token));
            }
            return groups.Properties()
                .Select(p => { var g = p.Value.ToObject<Group>(); g.Id = p.Name; return g; })
                .Where(g => g.Type == "Entertainment")
                .ToList();
        }

        /// <summary>Switches the streaming mode of an entertainment group on or off.</summary>
        public async Task<JToken> SetStreamingAsync(string id, bool active = true)
        {
            return await SendAsync(HttpMethod.Put, ApiBase + "groups/" + id, new JObject { ["stream"] = new JObject { ["active"] = active } }).ConfigureAwait(false);
        }

        private async Task<JToken> GetAsync(string path)
        {
            var client = await GetHttpClient().ConfigureAwait(false);
            return JToken.Parse(await client.GetStringAsync(new Uri(ApiBase + path)).ConfigureAwait(false));
        }

        private async Task<JToken> SendAsync(HttpMethod method, string url, JObject body)
        {
            var client = await GetHttpClient().ConfigureAwait(false);
            var request = new HttpRequestMessage(method, url) { Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json") };
            var response = await client.SendAsync(request).ConfigureAwait(false);
            var answer = JToken.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            var errors = Errors(answer);
            if (errors.Any())
            {
                throw new HueException(errors);
            }
            return answer;
        }

        private static List<HueError> Errors(JToken answer)
        {
            return (answer as JArray)?.Select(i => i["error"]?.ToObject<HueError>()).Where(e => e != null).ToList() ?? new List<HueError>();
        }
    }

    public class HueException : Exception
    {
        public HueException(IEnumerable<HueError> errors) : base(string.Join("; ", errors.Select(e => e.Description)))
        {
        }
    }
}
