/*
 * Supplies the catalogue of supported device SKUs, fetched once over HTTP and then cached for the
 * life of the process. GetSupportedSkus keeps the remote list only when the JSON body reports
 * status 200 and a non-empty supportSkus list. On any other body, a failed request or a timeout,
 * it parses the bundled OfflineDescriptions response instead. The other classes are the JSON
 * shapes that both sources are read into.
 */
using Newtonsoft.Json;
using SimHub.Plugins.SimuLight.Govee.Descriptions;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Govee.Descriptions
{
    static class DescriptionProvider
    {
        /// <summary>
        /// Null until the first GetSupportedSkus call fills it. It is not refreshed afterwards, so
        /// a fallback to the offline data also lasts for the whole process.
        /// </summary>
        static List<SupportedSku> SupportedSkus;

        public static IReadOnlyList<SupportedSku> GetSupportedSkus()
        {
            if (SupportedSkus == null)
            {
                // Double-checked locking: the outer test skips the lock once the list exists, and
                // the inner test stops a thread that was waiting on the lock from fetching a
                // second time.
                lock (typeof(DescriptionProvider))
                {
                    if (SupportedSkus == null)
                    {
                        try
                        {
                            HttpClient httpClient = new HttpClient()
                            {
                                Timeout = TimeSpan.FromMilliseconds(3000)
                            };
                            // Blocking on Result inside the lock makes every concurrent first
                            // caller wait up to the 3 second timeout. A timeout or HTTP error
                            // surfaces as an exception and is handled by the catch below.
                            var t = httpClient.GetStringAsync("https://app2.govee.com/bff-app/pc/v1/support-skus");

                            var details = JsonConvert.DeserializeObject<Root>(t.Result);

                            if (details.status==200 && details!= null && details.data?.supportSkus?.Count > 0)
                            {
                                SupportedSkus = details?.data?.supportSkus;
                            }else
                            {
                                SupportedSkus = JsonConvert.DeserializeObject<Root>(OfflineDescriptions.OfflineDescriptionsResponse).data?.supportSkus;
                            }
                        }
                        catch
                        {
                            SupportedSkus = JsonConvert.DeserializeObject<Root>(OfflineDescriptions.OfflineDescriptionsResponse).data?.supportSkus;
                        }
                    }
                }
            }
            return SupportedSkus.AsReadOnly();
        }
    }

    public class Data
    {
        public List<SupportedSku> supportSkus { get; set; }
    }

    public class Root
    {
        public int status { get; set; }
        public string message { get; set; }
        public Data data { get; set; }
    }

    public class SupportedSku
    {
        public string sku { get; set; }
        public string name { get; set; }
        public string imgUrl { get; set; }
        public bool supportRazer { get; set; }
        public bool supportFeast { get; set; }
        public int segmentNums { get; set; }

        public List<Version> versions { get; set; }
    }

    public class Version
    {
        public string bleVersionSoft { get; set; }
        public string bleVersionHard { get; set; }
    }
}
