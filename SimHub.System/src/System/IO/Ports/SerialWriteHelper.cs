using System;
using System.Threading;
using System.Threading.Tasks;

namespace System.IO.Ports
{
    public static class SerialWriteHelper
    {
        /// <summary>
        /// Runs a blocking Write on a worker thread and waits up to writeTimeoutMs per attempt.
        /// Timeouts and cancellations are retried up to maxAttempts; any fault from Write is
        /// rethrown at once without a retry.
        /// </summary>
        public static void WriteWithTimeoutAndRetrySync(this ISerialPort stream, byte[] buffer, int offset, int count, int writeTimeoutMs, int maxAttempts = 1, Action<string> log = null)
        {
            Task pending = null;
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                // The token only stops the task from starting; once Write is running it is not
                // interrupted, and a timed-out write keeps running in the background while the
                // next attempt waits on it again instead of starting another write.
                using (var cts = new CancellationTokenSource(writeTimeoutMs + 500))
                {
                    try
                    {
                        var task = pending != null && !pending.IsCanceled ? pending : Task.Run(() =>
                        { 
                            stream.Write(buffer, offset, count);
                        }, cts.Token);

                        // WaitAny returns -1 on timeout, so the loop moves on and waits on the same
                        // write again. With maxAttempts 3 and 200 ms, the caller can block for about
                        // 600 ms.
                        if (Task.WaitAny(new Task[] { task }, writeTimeoutMs) == -1)
                        {
                            log?.Invoke($"Attempt {attempt} timed out after {writeTimeoutMs} ms.");
                            pending = task;
                            continue;
                        }

                        if (task.IsFaulted && task.Exception != null)
                        {
                            log?.Invoke($"Attempt {attempt} failed: {task.Exception.InnerException?.GetType().Name} - {task.Exception.InnerException?.Message}");
                            // Rethrowing the inner exception sends it to the general catch below,
                            // which rethrows it, so write faults end the loop instead of being
                            // retried.
                            throw task.Exception.InnerException;
                        }

                        return;
                    }
                    catch (OperationCanceledException)
                    {
                        log?.Invoke($"Attempt {attempt} was cancelled (timeout).");
                    }
                    catch (Exception)
                    {
                        throw; // Don't retry on unknown/crit errors
                    }
                }
            }

            // Reached only when every attempt timed out or was cancelled. With maxAttempts of zero
            // or less, this throws without trying any write.
            throw new TimeoutException($"Sync serial write failed after {maxAttempts} attempt(s), each with {writeTimeoutMs} ms timeout.");
        }

        /// <summary>
        /// Same retry loop over WriteAsync. Unlike the sync version, a faulted write is logged and
        /// retried, and only exceptions thrown outside the awaited result stop the loop.
        /// </summary>
        public static void WriteWithTimeoutAndRetry(this ISerialPort stream,
                                                byte[] buffer,
                                                int offset,
                                                int count,
                                                int writeTimeoutMs,
                                                int maxAttempts = 1,
                                                Action<string> log = null)
        {
            Task pending = null;
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                int extraWait = 5; // ms
                // The token fires 5 ms after the wait limit, so a write that outlives the wait
                // gets cancelled soon after, if the port honours the token.
                using (var cts = new CancellationTokenSource(writeTimeoutMs + extraWait))
                {
                    try
                    {
                        var task = pending != null && !pending.IsFaulted && !pending.IsCanceled ? pending : stream.WriteAsync(buffer, offset, count, cts.Token);

                        if (Task.WaitAny(new Task[] { task }, writeTimeoutMs) == -1)
                        {
                            log?.Invoke($"Attempt {attempt} timed out after {writeTimeoutMs} ms.");
                            pending = task;
                            continue;
                        }

                        try
                        {
                            task.GetAwaiter().GetResult(); // May throw if WriteAsync faults
                            // Success
                            return;
                        }
                        catch (Exception ex)
                        {
                            // A faulted or cancelled write lands here and the loop retries, so
                            // write errors reach the caller only as the final TimeoutException.
                            log?.Invoke($"Attempt {attempt} failed: {ex.GetType().Name} - {ex.Message}");
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        log?.Invoke($"Attempt {attempt} was cancelled (timeout).");
                    }
                    catch (Exception)
                    {
                        throw; // Crit errors or unexpected failures, better to throw than to retry
                    }
                }
            }

            // All attempts failed
            throw new TimeoutException($"Async serial write failed after {maxAttempts} attempt(s), each with {writeTimeoutMs} ms timeout.");
        }
    }
}
