/*
 * Decides on each call whether a motion device should be parked for idleness, keeping the last
 * activity time and the last answer between calls. The method first respects connection failure
 * and safety stop. When the idle timeout is on, a forced unpark wins, each active source restarts
 * the countdown, and elapsed time is then compared with the timeout. ResetLastActivity makes the
 * next call behave like the first.
 */
using System;
using SimHub.Plugins.Motion.Contracts;
using Simhub.Plugins.Motion.Models;

namespace Simhub.Plugins.Motion.Settings;

public sealed class IdleManager
{
    /// <summary>
    /// Null until the first timed call or after ResetLastActivity. DateTime.MinValue makes the
    /// timeout count as already elapsed.
    /// </summary>
    public DateTime? lastActivity;
    public DateTime? lastForceUnpark;
    /// <summary>
    /// Sticky idle answer: once true it stays true until RearmTimer or CancelTimer clears it.
    /// </summary>
    private bool lastState;
    public void ResetLastActivity()
    {
        lastActivity = null;
    }
    public bool ShouldBeIdling(MotionDevice device, IMotionInputData inputData, bool geometryOverride, bool goToSensorCalibration)
    {
        // When the output connection has failed, the previous answer is returned and nothing is
        // updated.
        if (device.Output.ConnectionState == OutputConnectionState.Failure)
        {
            return lastState;
        }
        if (device.Output.IsSafetyStopped())
        {
            // A safety stop counts as activity while the device is awake, so it is not parked
            // during the stop. A device that is already idle stays idle.
            if (!lastState)
            {
                RearmTimer();
            }
            return lastState;
        }
        if (device.PowerSettings.UseIdleTimeout)
        {
            //Force unpark (from game or if the user wishes to keep the device unparked anyway).
            bool forceUnpark = (device.ForceOnlineOverride || (device.ForceOnline && device.PowerSettings.ShowForceOnlineButton)) | goToSensorCalibration;
            // Unpark is held for 2 seconds after the last forced request, so a brief drop of the
            // force flag does not park the device.
            if (forceUnpark || ((DateTime.UtcNow - (lastForceUnpark ?? DateTime.MinValue)).TotalSeconds < 2d))
            {
                if (forceUnpark)
                {
                    lastForceUnpark = DateTime.UtcNow;
                }
                // CancelTimer sets lastActivity to MinValue. If no source below rearms the timer
                // once the hold ends, the timeout is already exceeded and the device idles at
                // once.
                CancelTimer();
                return false;
            }

            // Each active source below restarts the countdown and clears the idle state.
            if (geometryOverride)
            {
                RearmTimer();
            }

            if (device.OpenXRMC.EnableCorEstimatorReceiver)
            {
                RearmTimer();
            }

            if (device.RemoteSimulatedMotionStateAggregator.IsEnabled)
            {
                RearmTimer();
            }

            if (device.SimulatedMotionStateAggregator.IsEnabled)
            {
                RearmTimer();
            }

            if (device.QuickMotionTest.IsEnabled)
            {
                RearmTimer();
            }

            if (device.PowerSettings.IdleDetectionMode == IdleDetection.GameConnectOrPausedAndProcess)
            {
                if (inputData.GameProcessDetected || inputData.GameConnected || inputData.GamePaused)
                {
                    RearmTimer();
                }
            }

            if (device.PowerSettings.IdleDetectionMode == IdleDetection.GameConnectedOrPaused)
            {
                if (inputData.GameConnected || inputData.GamePaused)
                {
                    RearmTimer();
                }
            }

            if (device.PowerSettings.IdleDetectionMode == IdleDetection.GameConnectedNotPaused)
            {
                if (inputData.GameConnected && !inputData.GamePaused)
                {
                    RearmTimer();
                }
            }

            // On the first call, StartInIdle parks the device at once; otherwise the countdown
            // starts now.
            if (lastActivity is null)
            {
                if (device.PowerSettings.StartInIdle)
                {
                    lastState = true;
                    lastActivity = DateTime.MinValue;
                }
                else
                {
                    RearmTimer();
                }
            }

            // ReSharper disable once PossibleInvalidOperationException
            if ((DateTime.UtcNow - (lastActivity ?? (device.PowerSettings.StartInIdle ? DateTime.MinValue : DateTime.UtcNow))).TotalSeconds > device.PowerSettings.IdleTimeoutSeconds || lastState)
            {
                // Example: with a 300 s timeout and last activity 301 s ago, the device idles. A
                // true lastState alone also keeps it idle.
                lastState = true;
                return true;
            }

            return false;
        }

        // Without an idle timeout the device never idles. Activity is stamped now, so turning the
        // timeout on starts a full countdown.
        lastState = false;
        lastActivity = DateTime.UtcNow;
        return false;
    }

    private void CancelTimer()
    {
        lastState = false;
        lastActivity = DateTime.MinValue;
    }

    private void RearmTimer()
    {
        lastActivity = DateTime.UtcNow;
        lastState = false;
    }
}
