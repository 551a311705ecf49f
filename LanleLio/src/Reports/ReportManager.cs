/*
 * Decides on each tick which report providers should write now and returns their payloads sized to
 * each provider's ReportLength. ReportToSend pairs a provider with the bytes to write.
 * ReportManager keeps state per ProviderId across calls: the time of the last send and, for
 * on-change providers, the last bytes sent, so GetReports must be called again and again with the
 * current UTC time for the gating to work. Fixed-frequency providers are polled at most once per
 * period. On-change providers are polled on every tick but sent only when their bytes differ from
 * the last ones sent and the period has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleLio.Reports
{
    /// <summary>
    /// Represents a single report about to be written on the wire.
    /// </summary>
    public class ReportToSend
    {
        /// <summary>The provider that produced this report.</summary>
        public IReportProvider Provider { get; }

        /// <summary>Normalized byte array (pre-sized to ReportLength).</summary>
        public byte[] Data { get; }

        public ReportToSend(IReportProvider provider, byte[] data)
        {
            // A null provider is rejected; null data becomes an empty array.
            Provider = provider ?? throw new ArgumentNullException(nameof(provider));
            Data     = data ?? Array.Empty<byte>();
        }
    }

    public sealed class ReportManager
    {
        /// <summary>
        /// The list is stored as given and read on every GetReports call, so changes to it take
        /// effect on the next tick.
        /// </summary>
        private readonly IList<IReportProvider> _providers;

        // Track last send per provider
        private readonly Dictionary<Guid, DateTime> _lastSend = new Dictionary<Guid, DateTime>();

        // Track last produced bytes per provider (for onChange)
        private readonly Dictionary<Guid, byte[]> _lastBytes = new Dictionary<Guid, byte[]>();

        public ReportManager(IList<IReportProvider> providers)
        {
            // A null list acts as a list with no providers.
            _providers = providers ?? new List<IReportProvider>();
        }

        /// <summary>
        /// Returns reports to send for this tick.
        /// Handles normalization + frequency gating + onChange lastFrame gating.
        /// </summary>
        public List<ReportToSend> GetReports(DateTime nowUtc)
        {
            var result = new List<ReportToSend>();

            foreach (var p in _providers)
            {
                // A MaxFrequency below 1 is treated as 1 Hz. The period is in seconds: 60 Hz gives
                // about 0.0167 s, and 0 gives 1 s.
                int freq = Math.Max(p.MaxFrequency, 1);
                double period = 1.0 / freq;

                // Only OnChange and FixedFrequency are handled; any other mode yields no report.
                switch (p.FrequencyMode)
                {
                    case ReportFrequency.OnChange:
                    {
                        // In this mode GetReport runs on every tick, whatever the frequency.
                        var bytes = p.GetReport();
                        // Null or empty output is skipped without touching the stored state.
                        if (bytes == null || bytes.Length == 0) break;

                        var normalized = PadOrTruncate(bytes, p.ReportLength);

                        // The first report from a provider always counts as a change.
                        if (!_lastBytes.TryGetValue(p.ProviderId, out var last) ||
                            !normalized.SequenceEqual(last))
                        {
                            // respect frequency after change
                            if (_lastSend.TryGetValue(p.ProviderId, out var tL) &&
                                (nowUtc - tL).TotalSeconds < period)
                                break;

                            // This is reached only once the period has passed. A change that
                            // arrives too early is dropped for this tick without updating
                            // _lastBytes, so it still counts as a change and goes out on a later
                            // tick.
                            result.Add(new ReportToSend(p, normalized));

                            // update state
                            _lastBytes[p.ProviderId] = (byte[])normalized.Clone();
                            // A clone is stored because PadOrTruncate can return the provider's
                            // own array, and later writes to that array must not alter the stored
                            // copy.
                            _lastSend[p.ProviderId]  = nowUtc;
                        }
                        break;
                    }

                    case ReportFrequency.FixedFrequency:
                    {
                        // The first call for a provider has no previous time, so the report is
                        // sent at once.
                        if (_lastSend.TryGetValue(p.ProviderId, out var tF))
                        {
                            if ((nowUtc - tF).TotalSeconds < period) break;
                        }

                        var bytes = p.GetReport();
                        _lastSend[p.ProviderId] = nowUtc; // mark tick regardless

                        // The time is stored even when the report is empty, so an empty result
                        // waits a full period before GetReport is called again.
                        if (bytes != null && bytes.Length != 0)
                        {
                            var normalized = PadOrTruncate(bytes, p.ReportLength);
                            result.Add(new ReportToSend(p, normalized));
                        }
                        break;
                    }
                }
            }

            return result;
        }

        private static byte[] PadOrTruncate(byte[] raw, int targetLen)
        {
            if (targetLen <= 0) return raw; // let driver validate
            // An equal length returns the same array, not a copy.
            if (raw.Length == targetLen) return raw;

            // Otherwise the bytes are zero-padded or cut: 10 bytes with a 64-byte target gain 54
            // trailing zeros, and 70 bytes keep only the first 64.
            var buf = new byte[targetLen];
            Array.Copy(raw, 0, buf, 0, Math.Min(raw.Length, targetLen));
            return buf;
        }
    }
}
