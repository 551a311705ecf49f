// Stands in for Q42.HueApi's bridge locators (IBridgeLocator, BridgeLocator, SsdpBridgeLocator, MdnsBridgeLocator).
// The base runs a derived locator under a time limit and reports each bridge found; the SSDP and mDNS network
// searches are not rebuilt here (they find no bridge).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Q42.HueApi.Models.Bridge;

namespace Q42.HueApi.Interfaces
{
    public interface IBridgeLocator
    {
        Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(TimeSpan timeout);

        Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(CancellationToken cancellationToken);
    }
}

namespace Q42.HueApi
{
    using Q42.HueApi.Interfaces;

    public abstract class BridgeLocator : IBridgeLocator
    {
        protected readonly HttpClient _httpClient = new HttpClient();

        public event EventHandler<LocatedBridge> BridgeFound;

        public async Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(TimeSpan timeout)
        {
            using (var cts = new CancellationTokenSource(timeout))
            {
                return await LocateBridgesAsync(cts.Token).ConfigureAwait(false);
            }
        }

        public abstract Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(CancellationToken cancellationToken);

        protected void OnBridgeFound(LocatedBridge bridge)
        {
            BridgeFound?.Invoke(this, bridge);
        }
    }

    public class SsdpBridgeLocator : BridgeLocator
    {
        public override Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(CancellationToken cancellationToken)
            => Task.FromResult(Enumerable.Empty<LocatedBridge>());
    }

    public class MdnsBridgeLocator : BridgeLocator
    {
        public override Task<IEnumerable<LocatedBridge>> LocateBridgesAsync(CancellationToken cancellationToken)
            => Task.FromResult(Enumerable.Empty<LocatedBridge>());
    }
}
