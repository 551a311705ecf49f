/*
 * Singleton stopwatch that limits a session to 20 minutes of running time when
 * GlobalLicenseManager.HasBaseLicense is true, and to 10 minutes otherwise.
 */
using System;
using System.Diagnostics;
using SimHub.Licensing;

namespace 맨;

internal class SessionTimer
{
    private Stopwatch stopwatch = new Stopwatch();

    internal static readonly SessionTimer Instance = new SessionTimer();

    internal void Stop()
    {
        stopwatch.Stop();
    }

    internal TimeSpan GetRemaining()
    {
        // The limit minus the elapsed time, clamped at zero. For example, 12 minutes elapsed gives
        // 0 without a base license and 8 minutes with one. The limit is read again on each call.
        return TimeSpan.FromSeconds(Math.Max(0.0, ((GlobalLicenseManager.HasBaseLicense ? TimeSpan.FromMinutes(20.0) : TimeSpan.FromMinutes(10.0)) - stopwatch.Elapsed).TotalSeconds));
    }

    internal bool IsActive()
    {
        // A stopped timer is never active. Stop pauses without resetting, so Start resumes from
        // the elapsed time.
        if (stopwatch.IsRunning)
        {
            return GetRemaining().TotalSeconds > 0.0;
        }
        return false;
    }

    public void Start()
    {
        stopwatch.Start();
    }
}
