/*
 * Runs a set of two-fan USB devices, tracking them by serial number. Init marks the output ready
 * and applies the enabled state. While the output is enabled, USB change events refresh the device
 * list on the UI dispatcher. Each Send drives every device in one of three ways: identify mode at
 * full speed, its mapped wind levels, or released with its output closed. Subclasses supply device
 * enumeration and the creation of the per-device output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public abstract class DualFansOutputBase:OutputBase
    {
        /// <summary>
        /// Until Init runs, enable changes and USB events do nothing, so no device scan happens
        /// before setup.
        /// </summary>
        private bool initialized;

        public DualFanDeviceOutputSettings OutputSettings { get; } = new DualFanDeviceOutputSettings();

        protected abstract List<string> GetDevicesSN();

        protected abstract void Allocate(DualFanDeviceOutputBase device);

        public override void Init()
        {
            initialized = true;
            OnIsEnabledChanged();
        }

        public override void FinalizeOutput()
        {
            // Each open output is sent zero on both fans, with the final flag set to true, before
            // it is disposed and cleared.
            for (int i = 0, n = OutputSettings.Devices.Count; i < n;i++)
            {
                var sw = OutputSettings.Devices[i];
                sw.Output?.SendToFan(  0, 0, true);
                sw.Output?.Dispose();
                sw.Output = null;
            }

        }
        protected override void OnIsEnabledChanged()
        {
            if (initialized)
            {
                // Unsubscribing first means repeated enable changes never attach the handler
                // twice.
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
            // Queued on the application dispatcher, so the method returns before the list changes,
            // and all collection edits happen on that thread.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var switches = GetDevicesSN();
                foreach (var item in switches)
                {
                    // Devices are only ever added here; one that disappears stays in the list and
                    // is merely marked disconnected below.
                    if (!OutputSettings.Devices.Any(i => i.SerialNumber == item))
                    {
                        OutputSettings.Devices.Add(new DualFanDeviceOutputBase
                        { 
                            SerialNumber = item,
                            IsConnected = true,
                        });
                    }
                }

                foreach (var item in OutputSettings.Devices)
                {
                    // For example, saved devices A and B with only A plugged in end up as A
                    // connected and B disconnected.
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
            // While any device is identifying, no other device takes the mapped branch. Those
            // devices fall through to release, so only the identified unit runs.
            bool identifying = OutputSettings.Devices.Any(i => i.Identify);
            foreach (var device in OutputSettings.Devices)
            {
                bool inUse = false;
                if (device.Identify)
                {
                    inUse = true;
                    // Allocate creates the device's output if it has none, so the SendToFan call
                    // that follows has a non-null target.
                    Allocate(device);
                    device.Output.SendToFan(100, 100, false);
                }
                else if (!identifying && (device.ChannelMapping1.Role != Role.Unused|| device.ChannelMapping2.Role != Role.Unused))
                {
                    inUse = true;
                    Allocate(device);
                    // A fan whose role is Unused keeps 0, so a device with one mapped channel runs
                    // the other fan at zero.
                    double value1 = 0;
                    double value2 = 0;
                    switch (device.ChannelMapping1.Role)
                    {

                        case Role.Center:
                            value1 = status.Center;
                            break;
                        case Role.Left:
                            value1 = status.Left;
                            break;
                        case Role.Right:
                            value1 = status.Right;
                            break;
                    }
                    switch (device.ChannelMapping2.Role)
                    {

                        case Role.Center:
                            value2 = status.Center;
                            break;
                        case Role.Left:
                            value2 = status.Left;
                            break;
                        case Role.Right:
                            value2 = status.Right;
                            break;
                    }
                    device.Output.SendToFan(value1, value2, false);
                }

                // Idle devices release their USB handle each tick; a later tick that uses them
                // again reallocates it.
                if (!inUse)
                {
                    device.Output?.SendToFan(0, 0, true);
                    device.Output?.Dispose();
                    device.Output = null;
                }
            }
        }
    }
}
