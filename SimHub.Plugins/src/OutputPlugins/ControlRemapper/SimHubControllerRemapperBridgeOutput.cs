/*
 * Copies button and axis values from a target mapping into a virtual controller bridge, then
 * writes the connection status and firmware versions back onto the bridge mapping. One lock guards
 * both the bridge field and the suspended flag. On system suspend the bridge is disposed and set
 * to null, and updates are skipped. After resume, the next UpdateInputs call creates a fresh
 * bridge. The latest firmware version is read lazily once, and a failure is logged and yields
 * null.
 */
using LanleLio;
using Microsoft.Win32;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Firmware;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using System;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
    public class SimHubControllerRemapperBridgeOutput : IDisposable
    {
        private bool suspended;

        private SimHubControllerRemapperBridgeManager simHubControllerReammperBridge = new SimHubControllerRemapperBridgeManager();

        private object suspendLock = new object();

        /// <summary>
        /// Evaluated at most once, on the first read of LatestVersion; if it throws, the exception
        /// is logged and null is cached as the result.
        /// </summary>
        private Lazy<string> val = new Lazy<string>(() =>
        {
            try
            {
                var current = FirmwareHelper.GetcurrentFirmwareVersion();
                return current;
            }
            catch (Exception e)
            {
                Logging.Current.Error(e);
            }
            return null;
        });

        public SimHubControllerRemapperBridgeOutput()
        {
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }


/// <summary>
/// Takes the same lock as UpdateInputs, so the bridge is never disposed while an update is using
/// it.
/// </summary>
private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
{
    lock (suspendLock)
    {
        switch (e.Mode)
        {
            case PowerModes.Resume:
                Logging.Current.Info("Computer resumed restating virtual controller");
                suspended = false;

                break;

            case PowerModes.Suspend:
                Logging.Current.Info("Computer suspended clearing virtual controller");

                // The null-conditional call covers a suspend that arrives while the bridge is
                // already null from an earlier suspend.
                simHubControllerReammperBridge?.Dispose();
                simHubControllerReammperBridge = null;

                suspended = true;

                break;
        }
    }
}

        public string LatestVersion => val.Value;

        public void Dispose()
        {
            Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            simHubControllerReammperBridge?.Dispose();
        }

public void UpdateInputs(SimHubControllerRemapperBridgeMapping vmapping, TargetControllerMapping mapping)
{
    lock (suspendLock)
    {
        if (suspended)
        {
            return;
        }

        // Rebuilds the bridge after a suspend and resume cycle left the field null.
        simHubControllerReammperBridge = simHubControllerReammperBridge ?? new SimHubControllerRemapperBridgeManager();

        var state = new SimHubControllerRemapperBridgeState();

        var vbuttons = mapping.Buttons;
        for (int i = 0; i < vbuttons.Count; i++)
        {
            var button = vbuttons[i];
            // Buttons are stored by their ButtonId, while axes below are stored by their position
            // in the list.
            state.Buttons[button.ButtonId] = button.IsPressed;
        }

        var vAxis = mapping.Axis;

        for (int i = 0; i < vAxis.Count; i++)
        {
            var axis = vAxis[i];
            state.Axis[i] = axis.OutputValue;
        }

        simHubControllerReammperBridge.Display(state);

        // Reports Starting until the bridge says it is connected; firmware fields are only filled
        // in once connected.
        vmapping.ControllerStatus = simHubControllerReammperBridge.IsConnected() ? ControllerStatus.Running : ControllerStatus.Starting;

        if (simHubControllerReammperBridge.IsConnected())
        {
            vmapping.FWVersion = simHubControllerReammperBridge?.Device?.FWVersion;
            vmapping.FWVersionLatest = LatestVersion;
            // Any difference between the two strings marks an update as available, including a
            // null latest version when the lazy read failed.
            vmapping.NewVersionAvailable = LatestVersion != vmapping.FWVersion;
        }
        else
        {
            vmapping.FWVersion = null;
        }
    }
}
    }
}
