/*
 * Downloads images from URLs and caches them per URL, with at most one download in flight per URL;
 * callers that arrive during a download share its task. GetAsync returns the cached result while
 * it is fresh: successes last for the caller's refresh interval (at least one second), and
 * failures last five seconds. Otherwise it starts RefreshAsync, which stores the result and clears
 * the in-flight task under the entry's lock. After starting a download, Trim evicts the least
 * recently accessed idle entries once there are more than 64.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    internal sealed class UrlImageData
    {
        public byte[] Bytes { get; }
        public ImageSource Image { get; }
        public bool IsSuccess => Bytes != null && Image != null;

        public UrlImageData(byte[] bytes, ImageSource image)
        {
            Bytes = bytes;
            Image = image;
        }
    }

    internal sealed class UrlImageCache
    {
        private const int MaxEntries = 64;
        private static readonly TimeSpan FailureCacheDuration = TimeSpan.FromSeconds(5);
        private static readonly HttpClient httpClient = new HttpClient();
        private readonly ConcurrentDictionary<string, CacheEntry> entries =
            new ConcurrentDictionary<string, CacheEntry>(StringComparer.Ordinal);
        /// <summary>
        /// Increasing counter stamped onto entries as their recency order for eviction.
        /// </summary>
        private long accessSequence;

        private sealed class CacheEntry
        {
            public readonly object SyncRoot = new object();
            public UrlImageData Value;
            public bool HasValue;
            public DateTime LastAttemptUtc;
            public long LastAccess;
            public Task<UrlImageData> RefreshTask;
        }

        public Task<UrlImageData> GetAsync(string url, int refreshIntervalSeconds)
        {
            var entry = entries.GetOrAdd(url, _ => new CacheEntry());
            // The stamp is taken before the lock, so callers that get a shared or cached result
            // also count as recent use.
            Interlocked.Exchange(ref entry.LastAccess, Interlocked.Increment(ref accessSequence));

            Task<UrlImageData> requestTask;
            lock (entry.SyncRoot)
            {
                if (entry.RefreshTask != null)
                {
                    return entry.RefreshTask;
                }

                // For example, with refreshIntervalSeconds 0 a good image is reused for 1 second,
                // while a failed result is retried after 5 seconds.
                var requiredAge = entry.Value?.IsSuccess == true
                    ? TimeSpan.FromSeconds(Math.Max(1, refreshIntervalSeconds))
                    : FailureCacheDuration;

                if (entry.HasValue && DateTime.UtcNow - entry.LastAttemptUtc < requiredAge)
                {
                    return Task.FromResult(entry.Value);
                }

                var completion = new TaskCompletionSource<UrlImageData>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                entry.RefreshTask = completion.Task;
                requestTask = entry.RefreshTask;
                // This runs without being awaited; RefreshTask is already set, so callers arriving
                // meanwhile return this same task.
                _ = RefreshAsync(url, entry, completion);
            }

            Trim();
            return requestTask;
        }

        private async Task RefreshAsync(
            string url,
            CacheEntry entry,
            TaskCompletionSource<UrlImageData> completion)
        {
            var result = await DownloadAsync(url).ConfigureAwait(false);
            lock (entry.SyncRoot)
            {
                entry.Value = result;
                entry.HasValue = true;
                entry.LastAttemptUtc = DateTime.UtcNow;
                // The task is cleared under the lock together with the new value, so the next
                // GetAsync sees either the in-flight task or the fresh result.
                entry.RefreshTask = null;
            }

            completion.TrySetResult(result);
        }

        internal static async Task<UrlImageData> DownloadAsync(string url)
        {
            try
            {
                var imageData = await httpClient.GetByteArrayAsync(url).ConfigureAwait(false);
                return new UrlImageData(imageData, DashboardImage.LoadImage(imageData));
            }
            catch
            {
                // Any network or decode failure becomes a failed result instead of an exception,
                // so the shared task still completes with a value.
                return new UrlImageData(null, null);
            }
        }

        private void Trim()
        {
            var excess = entries.Count - MaxEntries;
            if (excess <= 0)
            {
                return;
            }

            // Entries are visited oldest access first, and entries with a download in flight are
            // skipped, so the count can stay above 64.
            foreach (var candidate in entries.OrderBy(item => item.Value.LastAccess))
            {
                lock (candidate.Value.SyncRoot)
                {
                    if (candidate.Value.RefreshTask == null &&
                        entries.TryRemove(candidate.Key, out _))
                    {
                        excess--;
                    }
                }

                if (excess <= 0)
                {
                    break;
                }
            }
        }
    }
}
