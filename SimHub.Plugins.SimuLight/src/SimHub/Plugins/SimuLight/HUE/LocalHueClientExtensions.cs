/*
 * Decides whether an address hosts a bridge by fetching its description document directly over
 * plain HTTP, not through the client's API.
 */
using Q42.HueApi;

using SimHub.Plugins.SimuLight;

using System;
using System.Net.Http;
using System.Threading.Tasks;

using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.HUE
{
    static class LocalHueClientExtensions
    {
        /// <summary>
        /// Check a connection to a specific Bridge V2 endpoint
        /// </summary>
        public static async Task<bool> CheckConnectionEx(this LocalHueClient client, string ip)
        {
            // The result is true when the response is a 404 whose body contains the product phrase
            // checked below, or when any response body contains a friendlyName element. Empty or
            // other bodies, and any exception, give false.
            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = (System.Net.Http.HttpRequestMessage msg, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors) => true
            };

            try
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        // Asks for XML, the format of the description document.
                        httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/xml"));

                        var response = await httpClient.GetAsync("http://" + ip + "/description.xml")
                            .ConfigureAwait(false);

                        // A 404 is still accepted when its body names the bridge product.
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            if (!string.IsNullOrWhiteSpace(content) && content.Contains("hue personal wireless lighting", StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                        var contentXml = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // Any status passes here, not only success, as long as the body has a
                        // friendlyName tag; a 404 without the phrase also ends up here.
                        if (string.IsNullOrWhiteSpace(contentXml) || !contentXml.Contains("<friendlyName>", StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                //an exception indicates a failure to connect therefore an overall failure
                return false;
            }
        }
    }
}
