/*
 * Feeds a mapped controller state to a virtual controller bridge and writes connection and
 * firmware status back onto the mapping. UpdateInputs copies buttons and axes into a fresh bridge
 * state, sends it, then fills the status and firmware fields, creating the bridge manager when
 * none exists. A power-mode handler, added in the constructor and removed in Dispose, tears the
 * manager down on suspend and blocks updates until resume. suspendLock serialises both paths, so
 * no update runs against a manager that is being disposed.
 */
using LanleLio;
using Microsoft.Win32;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Firmware;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using System;
namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
    public class SimHubControllerRemapperBridgeOutput : IDisposable
    {
        private bool suspended = false;
        

        SimHubControllerRemapperBridgeManager simHubControllerReammperBridge = new SimHubControllerRemapperBridgeManager();
        object suspendLock = new object();

        /// <summary>
        /// Looks up the latest firmware version once, on first read of LatestVersion; a failure is
        /// logged and the null result is cached by Lazy for the life of this object.
        /// </summary>
        private Lazy<String> val = new Lazy<string>(() =>
        {
            try
            {
                return FirmwareHelper.GetcurrentFirmwareVersion();
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex);
            }
            return null;
        });

        

        public SimHubControllerRemapperBridgeOutput()
        {
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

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
                        // The manager is dropped here and rebuilt by the null-coalescing
                        // assignment in UpdateInputs on its first call after resume, so the
                        // virtual controller is recreated rather than reused across sleep.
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
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            simHubControllerReammperBridge?.Dispose();
        }

        public void UpdateInputs(SimHubControllerRemapperBridgeMapping vmapping, TargetControllerMapping mapping)
        {
            lock (suspendLock)
            {
                if (suspended) return;

                simHubControllerReammperBridge = simHubControllerReammperBridge ?? new SimHubControllerRemapperBridgeManager();
                SimHubControllerRemapperBridgeState simHubControllerReammperBridgeState = new SimHubControllerRemapperBridgeState();

                var input1 = (mapping.Buttons);
                for (int i = 0; i < input1.Count; i++)
                {
                    ButtonMap input = input1[i];
                    // Buttons are placed by their ButtonId, whereas axes below are placed by list
                    // position, so axis order in the mapping decides which output axis each value
                    // drives.
                    simHubControllerReammperBridgeState.Buttons[input.ButtonId] = input.IsPressed;
                }

                var input2 = mapping.Axis;
                for (int n = 0; n < input2.Count; n++)
                {
                    AxisOutputMap axis = input2[n];
                    simHubControllerReammperBridgeState.Axis[n] = axis.OutputValue;
                }

                simHubControllerReammperBridge.Display(simHubControllerReammperBridgeState);
                vmapping.ControllerStatus = simHubControllerReammperBridge.IsConnected() ? ControllerStatus.Connected : ControllerStatus.Polling;

                if (simHubControllerReammperBridge.IsConnected())
                {
                    vmapping.FWVersion = simHubControllerReammperBridge?.Device?.FWVersion;

                    vmapping.FWVersionLatest = LatestVersion;
                    // Compared as plain strings, so any difference between the two, not only a
                    // higher latest version, sets the flag.
                    vmapping.NewVersionAvailable = LatestVersion != vmapping.FWVersion;
                }
                else
                {
                    // FWVersionLatest and NewVersionAvailable keep their previous values while
                    // disconnected; only the device version is cleared.
                    vmapping.FWVersion = null;
                }
            }
        }
    }
}
