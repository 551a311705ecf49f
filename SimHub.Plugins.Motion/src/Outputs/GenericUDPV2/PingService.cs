/*
 * Checks that one IP address keeps answering ICMP echo requests, either once on demand or in a
 * background loop. Start launches a loop that waits the interval, pings with the timeout, and
 * repeats. The first exception or non-success status ends the loop and raises Failed once with a
 * reason. Start, Stop and the failure path all swap the shared cancellation source under one lock.
 * A loop reports only if its source is still current and not cancelled, so Stop and Dispose end
 * monitoring silently.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2
{
    internal sealed class PingFailedEventArgs : EventArgs
    {
        public PingFailedEventArgs(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }
    }

    internal sealed class PingService : IDisposable
    {
        /// <summary>
        /// The same ASCII payload is reused by every synchronous and asynchronous send.
        /// </summary>
        private static readonly byte[] PingBuffer = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");

        private readonly IPAddress targetAddress;
        private readonly TimeSpan interval;
        private readonly int timeoutMs;
        private readonly object lifecycleSync = new object();
        /// <summary>
        /// Non-null only while a monitor loop is current; null after Stop or a failure, which lets
        /// Start run a new loop.
        /// </summary>
        private CancellationTokenSource cancellation;

        public PingService(IPAddress targetAddress, int intervalMs = 1000, int timeoutMs = 300)
        {
            this.targetAddress = targetAddress ?? throw new ArgumentNullException(nameof(targetAddress));
            interval = TimeSpan.FromMilliseconds(intervalMs);
            this.timeoutMs = timeoutMs;
        }

        public event EventHandler<PingFailedEventArgs> Failed;

        public PingReply Ping()
        {
            using (var ping = new Ping())
            {
                return ping.Send(targetAddress, timeoutMs, PingBuffer, CreateOptions());
            }
        }

        public void Start()
        {
            CancellationTokenSource monitorCancellation;
            lock (lifecycleSync)
            {
                // A repeated Start while monitoring is ignored, so at most one loop is current.
                if (cancellation != null)
                {
                    return;
                }

                monitorCancellation = new CancellationTokenSource();
                cancellation = monitorCancellation;
            }

            // The task is discarded; failures reach callers only through Failed, and cancellation
            // is swallowed inside the loop.
            _ = MonitorAsync(monitorCancellation);
        }

        public void Stop()
        {
            CancellationTokenSource monitorCancellation;
            lock (lifecycleSync)
            {
                // Taking and clearing the source under the lock means only the first of several
                // Stop calls cancels and disposes it.
                monitorCancellation = cancellation;
                cancellation = null;
            }

            if (monitorCancellation != null)
            {
                monitorCancellation.Cancel();
                monitorCancellation.Dispose();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task<PingReply> PingAsync()
        {
            using (var ping = new Ping())
            {
                return await ping
                    .SendPingAsync(targetAddress, timeoutMs, PingBuffer, CreateOptions())
                    .ConfigureAwait(false);
            }
        }

        private async Task MonitorAsync(CancellationTokenSource monitorCancellation)
        {
            var cancellationToken = monitorCancellation.Token;

            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // The delay comes before the ping, so with the defaults the first request goes
                    // out about 1000 ms after Start.
                    await Task.Delay(interval, cancellationToken).ConfigureAwait(false);

                    PingReply result;
                    try
                    {
                        result = await PingAsync().ConfigureAwait(false);
                    }
                    catch (Exception exception)
                    {
                        NotifyFailure(monitorCancellation, exception.Message);
                        return;
                    }

                    if (result.Status != IPStatus.Success)
                    {
                        NotifyFailure(monitorCancellation, result.Status.ToString());
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void NotifyFailure(CancellationTokenSource monitorCancellation, string reason)
        {
            EventHandler<PingFailedEventArgs> failed;
            lock (lifecycleSync)
            {
                // A loop whose source was replaced or cancelled stays silent, so it cannot clear a
                // newer loop's source or raise Failed after Stop.
                if (!ReferenceEquals(cancellation, monitorCancellation) || monitorCancellation.IsCancellationRequested)
                {
                    return;
                }

                cancellation = null;
                failed = Failed;
            }

            // Disposal and the handler call both run outside the lock, so a handler may call Start
            // again without blocking on it.
            monitorCancellation.Dispose();
            if (failed != null)
            {
                failed(this, new PingFailedEventArgs(reason));
            }
        }

        private static PingOptions CreateOptions()
        {
            return new PingOptions { DontFragment = true };
        }
    }
}
