/*
 * Extends the library's local client with a username check and an override that returns a new HTTP
 * client on each call. The check reads the lights endpoint and returns false when the bridge
 * answers with an error entry or the request fails.
 */
using Newtonsoft.Json;

using Q42.HueApi;

using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.HUE
{
    public class LocalHueClientEx : LocalHueClient
    {
        #region Instance creation
        public LocalHueClientEx(string ip) : base(ip) { }
        public LocalHueClientEx(string ip, string appKey, string clientKey) : base(ip, appKey, clientKey) { }
        #endregion

        /// <summary>
        /// A successful response without the text "error" returns true. Otherwise the body is
        /// parsed as an array of entries, and any entry with a nonzero error type gives false. Any
        /// exception, including a non-success status or a body that is not an array, also gives
        /// false.
        /// </summary>
        public async Task<bool> CheckUserName()
        {
            try
            {
                var client = await GetHttpClient().ConfigureAwait(false);
                string resultString = await client.GetStringAsync(new Uri(string.Format("{0}lights", ApiBase))).ConfigureAwait(false);
                if (resultString.Contains("\"error\""))
                {
                    var response = JsonConvert.DeserializeObject<Root[]>(resultString);
                    if (response?.Any(i => (i.error?.type ?? 0) != 0) == true)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
            
        }

        public override Task<HttpClient> GetHttpClient()
        {
            return Task.FromResult(new HttpClient(new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = (System.Net.Http.HttpRequestMessage msg, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors) => true
            }));
        }

        public class Error
        {
            public int type { get; set; }
            public string address { get; set; }
            public string description { get; set; }
        }

        /// <summary>
        /// One element of an error array returned by the bridge.
        /// </summary>
        public class Root
        {
            public Error error { get; set; }
        }
    }
}
