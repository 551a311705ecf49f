/*
 * Runs a list of single-channel fan devices, using HSROutput handles and the device list in
 * HSROutputSettings. Init marks the output ready and applies the enabled state. While the output
 * is enabled, USB change events refresh the device list on the UI dispatcher. Each Send drives
 * every device in one of three ways: identify mode at 100, its single mapped wind level, or
 * released with its output closed. Outputs are created lazily per device by Allocate.
 */
using System;
using System.Linq;
using System.Windows;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class HRSFanOutput:OutputBase
    {
        public HSROutputSettings HSROutputSettings { get; } = new HSROutputSettings();

        /// <summary>
        /// Until Init runs, enable changes and USB events do nothing.
        /// </summary>
        private bool initialized;

        public override bool? IsConnected()
        {
            return null;
        }

        public override void Init()
        {
            initialized = true;
            OnIsEnabledChanged();
        }

        public override void FinalizeOutput()
        {
            // Each open output gets speed 0 with the flag set to true, then is disposed and
            // cleared.
            for (int i = 0, n = HSROutputSettings.Devices.Count; i < n;i++)
            {
                var sw = HSROutputSettings.Devices[i];
                sw.Output?.SendToFan(  0, true);
                sw.Output?.Dispose();
                sw.Output = null;
            }

        }
        protected override void OnIsEnabledChanged()
        {
            if (initialized)
            {
                // Unsubscribing before any resubscribe keeps at most one handler attached.
                USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
                if (IsEnabled)
                {
                    UpdateDeviceList();
                    USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DevicesChanged;
                }
                else
                {
                    USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
                }
            }
        }

        private void UpdateDeviceList()
        {
            // Queued on the UI dispatcher, so edits to the bound device list happen on that thread
            // and finish after this method returns.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var switches = HSROutput.GetDevices();
                foreach (var item in switches)
                {
                    // New serials are added as connected; existing entries are never removed, only
                    // marked disconnected below.
                    if (!HSROutputSettings.Devices.Any(i => i.SerialNumber == item))
                    {
                        HSROutputSettings.Devices.Add(new HSROutputDevice { 
                            SerialNumber = item,
                            IsConnected = true,
                        });
                    }
                }

                foreach (var item in HSROutputSettings.Devices)
                {
                    item.IsConnected = switches.Any(i => i == item.SerialNumber);
                }
            });
        }
        
        private void USBChangeDetectorService_DevicesChanged(object sender, EventArgs e)
        {
            if (initialized)
            {
                UpdateDeviceList();
            }
        }

        public override void Send(OutputStatus status)
        {
            // While any device identifies, all other devices take the release branch.
            bool identifying = HSROutputSettings.Devices.Any(i => i.Identify);
            foreach (var device in HSROutputSettings.Devices)
            {
                if (device.Identify)
                {
                    Allocate(device);
                    device.Output.SendToFan(100,false);
                }
                else if (!identifying && device.ChannelMapping.Role != Role.Unused)
                {
                    Allocate(device);
                    double value = 0;
                    // Center, Left and Right select the matching level; any other role leaves 0.
                    switch (device.ChannelMapping.Role)
                    {
                        
                        case Role.Center:
                            value = status.Center;
                            break;
                        case Role.Left:
                            value = status.Left;
                            break;
                        case Role.Right:
                            value = status.Right;
                            break;
                    }
                    device.Output.SendToFan(value,false);
                }
                else
                {
                    // Closing the handle of an unused device frees it; Allocate reopens it when
                    // the device becomes active again.
                    device.Output?.SendToFan(0,true);
                    device.Output?.Dispose();
                    device.Output = null;
                }
            }
        }

        /// <summary>
        /// Reuses an existing output, so a device gets a new HSROutput only after its previous one
        /// was released.
        /// </summary>
        private static void Allocate(HSROutputDevice device)
        {
            device.Output = device.Output ?? new ShakeItV3.HSROutput(true, device.SerialNumber);
        }
    }
}
