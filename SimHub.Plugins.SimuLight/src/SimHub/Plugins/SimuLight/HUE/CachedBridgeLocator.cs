/*
 * Keeps a saved list of reachable bridges, lets the user pick a bridge and then an entertainment
 * group, and gets a credential for each bridge through peering. The singleton locator loads its
 * cache from a JSON file and starts a background loop that sleeps until EnqueueDetection is
 * called. Each pass runs three discovery strategies plus the cache itself in parallel, keeps the
 * bridges that pass a connection check, raises BridgeLocated and saves the file. The bridge lister
 * subscribes weakly to that event, shows cached bridges first and then asks for detection. The
 * group lister reads a stored credential without peering and lists that bridge's entertainment
 * groups.
 */
using Newtonsoft.Json;

using Q42.HueApi;
using Q42.HueApi.Interfaces;
using Q42.HueApi.Models.Bridge;
using Q42.HueApi.StatusCodes;

using static SimHub.Logging;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using TaltaZa.Extensions;
using TaltaZa;
using System.Windows;

namespace SimHub.Plugins.SimuLight.HUE
{
    /// <summary>
    /// A HUE bridge locator that caches detected bridges. Also checks if the cache is valid.
    /// Defines a bridge locating strategy that will run automatically and stay valid, then watches that it stay connected, but will avoid the bridge locating operation unless the first call to "locate" is done. (saves a lot of system ressources and network requests)
    /// </summary>
    internal class CachedBridgeLocator : IBridgeLocator
    {
        /// <summary>
        /// Created on first use of Instance; creating it loads the cache and starts the detection
        /// loop.
        /// </summary>
        private static CachedBridgeLocator _Instance;
        /// <summary>
        /// Keyed by bridge id, so a bridge found by several strategies, or found again at a new
        /// address, replaces its entry instead of adding a duplicate. It is written by the
        /// detection loop and by callers of GetBridges.
        /// </summary>
        private ConcurrentDictionary<string, LocatedBridge> Bridges = new ConcurrentDictionary<string, LocatedBridge>();
        /// <summary>
        /// Starts unsignalled, so the loop does no work until the first EnqueueDetection.
        /// Auto-reset means several Set calls made before a wait release only one pass.
        /// </summary>
        private AutoResetEvent AutoResetEvent = new AutoResetEvent(false);
        private CachedBridgeLocator()
        {
            // If the loader returns null, the cache starts empty.
            Bridges = "PluginsData\\Common\\SimuLightSettings.HueBridges.json".FromJsonFileWithVersionning<ConcurrentDictionary<string, LocatedBridge>>() ?? new ConcurrentDictionary<string, LocatedBridge>();
            RunDetection();
        }

        private void RunDetection()
        {
            Task.Run(async () =>
            {
                // Holds this pool thread until the first detection request.
                AutoResetEvent.WaitOne();
                while (true)
                {
                    IBridgeLocator Locator1 = new HttpBridgeLocator();
                    IBridgeLocator Locator2 = new SsdpBridgeLocator();
                    IBridgeLocator Locator3 = new MdnsBridgeLocator();
                    // Each strategy gets five seconds. The cached locator is included so entries
                    // from the file are rechecked and reported through BridgeLocated too. WhenAll
                    // waits for all four, and each test catches its own errors, so one failing
                    // strategy does not stop the others.
                    await Task.WhenAll(TestBridgeLocatorWithTimeout(Locator1, TimeSpan.FromSeconds(5)), TestBridgeLocatorWithTimeout(Locator2, TimeSpan.FromSeconds(5)), TestBridgeLocatorWithTimeout(Locator3, TimeSpan.FromSeconds(5)), TestBridgeLocatorWithTimeout(this, TimeSpan.FromSeconds(5)));
                    await Task.Delay(2000);
                    // While anything is subscribed to BridgeLocated, passes repeat with a
                    // two-second pause between them. With no subscribers the loop waits for the
                    // next EnqueueDetection.
                    if (BridgeLocated == null)
                    {
                        AutoResetEvent.WaitOne();
                    }
                }
            });
        }

        /// <summary>
        /// Wakes the detection loop. If a pass is already running, the signal stays set and is
        /// consumed at the next wait.
        /// </summary>
        public void EnqueueDetection()
        {
            AutoResetEvent.Set();
        }

        public event EventHandler<LocatedBridgeEventArgs> BridgeLocated;

        /// <summary>
        /// Runs one locator and checks each returned address with CheckConnectionEx. For each
        /// bridge that responds, it updates the cache, raises BridgeLocated and rewrites the file,
        /// all from the detection task rather than the caller's thread.
        /// </summary>
        private async Task TestBridgeLocatorWithTimeout(IBridgeLocator locator, TimeSpan timeout)
        {
            try
            {
                foreach (var bridgeIp in await locator.LocateBridgesAsync(timeout))
                {
                    if(await new LocalHueClient(bridgeIp.IpAddress).CheckConnectionEx(bridgeIp.IpAddress))
                    {
                        // The add and update paths both store the newly found entry, so the latest
                        // address wins.
                        Bridges.AddOrUpdate(bridgeIp.BridgeId, k => bridgeIp, (k, o) => bridgeIp);
                        BridgeLocated?.Invoke(this, new LocatedBridgeEventArgs(bridgeIp));
                        SaveBridges();
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and this strategy adds nothing in this pass.
                Current.Error(e);
            }
        }

        /// <summary>
        /// Returns null when no reachable cached bridge has this id, and then also asks for a
        /// detection pass so a later call can find it. Because it goes through GetBridges, every
        /// cached bridge is probed on each call.
        /// </summary>
        public async Task<LocatedBridge> GetBridge(string id)
        {
            var res = (await GetBridges()).FirstOrDefault(i => i.BridgeId == id);
            if(res == null)
            {
                EnqueueDetection();
            }
            return res;
        }

        private void SaveBridges()
        {
            Bridges.ToJsonFileWithVersionning("PluginsData\\Common\\SimuLightSettings.HueBridges.json");
        }

        /// <summary>
        /// Probes the cached bridges one after another. Reachable ones are returned; unreachable
        /// ones are removed from the cache, and the file is rewritten after each removal. A bridge
        /// that is briefly offline is therefore dropped until detection finds it again.
        /// </summary>
        public async Task<IEnumerable<LocatedBridge>> GetBridges()
        {
            var res = new List<LocatedBridge>();

            // Iterates a snapshot, so entries removed here or added by the detection loop do not
            // change this pass.
            foreach (var bridge in Bridges.ToList())
            {
                if (await new LocalHueClient(bridge.Value.IpAddress).CheckConnectionEx(bridge.Value.IpAddress))
                {
                    res.Add(bridge.Value);
                }
                else
                {
                    Bridges.TryRemove(bridge.Key,out _);
                    SaveBridges();
                }
            }
            return res;
        }

        /// <summary>
        /// Answers from the cache alone, with no network access; the detection loop uses it to
        /// recheck the saved bridges.
        /// </summary>
        public async Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(TimeSpan timeout)
        {
            return Bridges.Select(i => i.Value).ToArray();
        }

        public async Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(CancellationToken cancellationToken)
        {
            return Bridges.Select(i => i.Value).ToArray();
        }

        /// <summary>
        /// Creates the singleton on first access, which loads the cache and starts the waiting
        /// detection loop.
        /// </summary>
        public static CachedBridgeLocator Instance
        {
            get
            {
                _Instance = _Instance ?? new CachedBridgeLocator();
                return _Instance;
            }
        }

        /// <summary>
        /// Discovery through a remote discovery endpoint: fetches a JSON array of id and internal
        /// address pairs and turns each pair into a LocatedBridge.
        /// </summary>
        public class HttpBridgeLocator : BridgeLocator
        {
            public override async Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(CancellationToken cancellationToken)
            {
                // A failed status or a cancelled token gives an empty list; a null body gives an
                // empty sequence.
                using (var response = await _httpClient.GetAsync(NuPnPUrl, cancellationToken).ConfigureAwait(false))
                    if (response.IsSuccessStatusCode && !cancellationToken.IsCancellationRequested)
                    {
                        var data = JsonConvert.DeserializeObject<NuPnPResponse[]>(await response.Content.ReadAsStringAsync());
                        if (data != null)
                        {
                            var ret = data.Select(x => new LocatedBridge() { BridgeId = x.Id, IpAddress = x.InternalIpAddress }).ToList();
                            // Each result is also passed to OnBridgeFound before the list is
                            // returned.
                            ret.ForEach(OnBridgeFound);
                            return ret;
                        }
                        else
                        {
                            return Enumerable.Empty<LocatedBridge>();
                        }
                    }
                return new List<LocatedBridge>();
            }

            readonly Uri NuPnPUrl = new Uri("https://discovery.meethue.com");

            /// <summary>
            /// Filled by name from each entry of the discovery response.
            /// </summary>
            internal class NuPnPResponse
            {
                public String Id { get; set; }
                public String InternalIpAddress { get; set; }

                public String MacAddress { get; set; }
            }
        }
    }


    /// <summary>
    /// Keeps peering results per bridge id in a JSON file and runs the peering dialog when a new
    /// peering is needed.
    /// </summary>
    internal class HueBridgeCredentialsStore
    {
        /// <summary>
        /// Loaded on the first GetCredential call and rewritten after each successful peering.
        /// </summary>
        private static Dictionary<string, RegisterEntertainmentResult> Keys;
        /// <summary>
        /// With allowPeering false and forcePeer false, no dialog opens: it returns the stored
        /// credential, or null if there is none or the bridge returns no lights. With allowPeering
        /// true, the user may replace an existing peering and is prompted to press the bridge
        /// button until registration succeeds; Cancel returns null. A username the bridge rejects
        /// leads to a forced re-peering through a recursive call.
        /// </summary>
        public static async Task<RegisterEntertainmentResult> GetCredential(FrameworkElement owner, string bridgeId, string bridgeIp, bool allowPeering, bool forcePeer = false)
        {

            if (Keys == null)
            {
                Keys = "PluginsData\\Common\\SimuLightSettings.HueKeys.json".FromJsonFileWithVersionning<Dictionary<string, RegisterEntertainmentResult>>() ?? new Dictionary<string, RegisterEntertainmentResult>();
            }

            var cred = Keys.GetValueOrDefault(bridgeId);
            if (cred != null && !forcePeer && allowPeering)
            {
                if (MessageBox.Show(Window.GetWindow(owner), "A peering already exists for this bridge.\r\nDo you want to keep the existing connection?\r\n\r\nPress No to create a new peering.", "Bridge peering", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    cred = null;
                }
            }

            // Operator precedence makes this (no credential and peering allowed) or forcePeer, so
            // forcePeer starts peering even when allowPeering is false.
            if (cred == null && allowPeering || forcePeer)
            {
                if (forcePeer)
                {
                    cred = null;
                }

                var client = new LocalHueClientEx(bridgeIp);
                String failedMessage = "";
                // Repeats until registration succeeds; after a failure, the next prompt starts
                // with a failure note.
                while (cred == null)
                {
                    var r = MessageBox.Show(Window.GetWindow(owner), failedMessage + "Press the peer button of your bridge, then press ok.", "Bridge peering", MessageBoxButton.OKCancel);
                    if (r == MessageBoxResult.OK)
                    {
                        try
                        {

                            try
                            {
                                // The first attempt uses the client's default transport. Any
                                // exception retries once over HTTPS, and a second failure goes to
                                // the outer catch.
                                cred = await client.RegisterAsync("SimHub", Environment.MachineName, true);
                            }
                            catch
                            {
                                client.UseHttps = true;
                                cred = await client.RegisterAsync("SimHub", Environment.MachineName, true);
                            }

                            // Replaces any earlier credential for this bridge and saves it at
                            // once.
                            Keys[bridgeId] = cred;
                            Keys.ToJsonFileWithVersionning("PluginsData\\Common\\SimuLightSettings.HueKeys.json");
                        }
                        catch (Exception)
                        {
                            failedMessage = "Peering failed. ";
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            // Tests the credential by reading the lights with a client set up with its username.
            if (cred != null) // check and recover
            {
                if (bridgeIp != null)
                {
                    var client = new LocalHueClientEx(bridgeIp);
                    client.Initialize(cred.Username);
                    var res = await client.GetLightsAsync();
                    // A rejected username leads to re-peering only when peering is allowed;
                    // otherwise a null light list makes the result null.
                    if (allowPeering && await client.CheckUserName() == false)
                    {
                        return await GetCredential(owner, bridgeId, bridgeIp, allowPeering, true);
                    }
                    else if (res == null)
                    {
                        return null;
                    }
                }
            }
            return cred;

        }
    }

    /// <summary>
    /// Bridge list for the scanner, fed by the BridgeLocated event and by an initial read of the
    /// reachable cache, so the same bridge can be reported more than once under the same UniqueId.
    /// </summary>
    public class HueBridgeLister : Plugins.UI.DeviceScannerModels.ListerBase
    {
        public HueBridgeLister(IEnumerable<string> existingAddresses) : base(existingAddresses)
        {
            // A weak subscription lets the lister be garbage-collected even though the singleton
            // lives on. While it is subscribed, the detection loop keeps repeating.
            WeakEventManager<CachedBridgeLocator, LocatedBridgeEventArgs>.AddHandler(CachedBridgeLocator.Instance, nameof(CachedBridgeLocator.BridgeLocated), located);
            Task.Run(async () =>
            {
                //the detection takes a while so let's get the already known bridges
                foreach (var i in await CachedBridgeLocator.Instance.GetBridges())
                {
                    // Cached bridges are listed at once, without waiting for a detection pass.
                    located(this, new LocatedBridgeEventArgs(i));
                }
            });
            //request immediate bridge detection
            CachedBridgeLocator.Instance.EnqueueDetection();
        }

        /// <summary>
        /// Called from the event and from the initial task, so it runs on background threads. Each
        /// call adds one device named from the address and the upper-cased id.
        /// </summary>
        private void located(object sender, LocatedBridgeEventArgs e)
        {
            var disc = e.Bridge;
            var i = new Plugins.UI.DeviceScannerModels.ListedDevice<LocatedBridge>()
            {
                Device = disc
            };
            i.UniqueId = disc.BridgeId;
            i.Name = $"Bridge {disc.IpAddress} : {disc.BridgeId.ToUpperInvariant()}";
            OnDeviceAdded(i);
        }

        public override string GetHeaderMessage()
        {
            return "Please pick a HUE bridge (HUE bridge V2 or Hue Bridge Pro)";
        }

        public override void Dispose()
        {
            // Once no other handler remains, the detection loop goes back to waiting after its
            // current pass.
            WeakEventManager<CachedBridgeLocator, LocatedBridgeEventArgs>.RemoveHandler(CachedBridgeLocator.Instance, nameof(CachedBridgeLocator.BridgeLocated), located);
        }

        public override object GetAllFoundDevices()
        {
            return null;
        }

        public override void Start()
        {
        }
    }

    /// <summary>
    /// Lists the entertainment groups of one bridge using its stored credential; it never starts
    /// peering.
    /// </summary>
    public class HueGroupLister : Plugins.UI.DeviceScannerModels.ListerBase
    {
        public HueGroupLister(IEnumerable<string> existingAddresses, string bridgeId, string bridgeIp) : base(existingAddresses)
        {
            Task.Run(async () =>
            {
                
                // allowPeering is false, so no dialog opens and a null owner is accepted.
                var info = await HueBridgeCredentialsStore.GetCredential(null, bridgeId, bridgeIp, false);
                var Client = new StreamingHueClientEx(bridgeIp, info.Username, info.StreamingClientKey);

                foreach (var disc in await Client.LocalHueClient.GetEntertainmentGroups())
                {
                    var i = new Plugins.UI.DeviceScannerModels.ListedDevice<Q42.HueApi.Models.Groups.Group>()
                    {
                        Device = disc
                    };
                    // Prefixing the bridge id keeps group ids distinct across bridges.
                    i.UniqueId = bridgeId + disc.Id.ToString();
                    i.Name = $"Group {disc.Id} : {disc.Name}";
                    OnDeviceAdded(i);
                }
            });
        }

        public override string GetHeaderMessage()
        {
            return "Please pick an entertainment group\r\n\r\nPlease note : There can be only a single entertainment group connected at once per bridge. You can enable or disable the wanted group per layout profile.";
        }

        public override void Dispose()
        {
        }

        public override object GetAllFoundDevices()
        {
            return null;
        }

        public override void Start()
        {
        }
    }
}
