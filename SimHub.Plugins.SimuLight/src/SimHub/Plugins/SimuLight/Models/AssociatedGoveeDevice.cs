/*
 * Sends segment colors to a Govee device, found by `ID`, on a background task and drops any call
 * that arrives while an update is still running. The first `SetColors` gets a driver instance and
 * keeps it until `Dispose`. Each update looks the device up again, copies the power-off setting
 * onto it and sets `IsConnected` from whether the lookup succeeded. `Dispose` waits for a pending
 * update before it disposes the device and releases the driver, and `Stop` just calls it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Govee;
using Govee.Models;
using Newtonsoft.Json;

namespace SimHub.Plugins.SimuLight.Models
{
    public class AssociatedGoveeDevice : MultipleAreaDevice, IPowerOffAtExit
    {
        private GoveeDriverInstance driver;

        private Task updateTask;

        public bool PowerOffAtExit { get => powerOffAtExit; set { if (powerOffAtExit == value) return; powerOffAtExit = value; OnPropertyChanged(); } }
        private bool powerOffAtExit = true;

        public AssociatedGoveeDevice() : base()
        {
            SupportsWhite = false;
        }

        public AssociatedGoveeDevice(int segmentsCount) : base(segmentsCount)
        {
            SupportsWhite = false;
        }

        public string ID { get => id; set { if (string.Equals(id, value, StringComparison.Ordinal)) return; id = value; OnPropertyChanged(); } }
        private string id;
        public override void Stop()
        {
            Dispose();
        }
        public override void Dispose()
        {
            // Waiting first keeps a running update from using `Device` or `driver` after they are
            // cleared below.
            updateTask?.Wait();
            Device?.Dispose();
            Device = null;
            driver?.Release();
            driver = null;
            IsConnected = false;
        }

        private GoveeDevice Device { get => device; set { if (object.Equals(device, value)) return; device = value; OnPropertyChanged(); } }
        private GoveeDevice device;
        public override void SetColors(IList<ColorResult> colors)
        {
            if (driver == null)
            {
                driver = GoveeDriver.GetInstance();
            }
            // A new update starts only when no earlier task exists or the last one has finished.
            // Otherwise the colors are discarded, so updates never queue up behind a slow device.
            if (updateTask == null || updateTask.IsCompleted || updateTask.IsFaulted)
            {
                updateTask = Task.Run(() =>
                {
                    try
                    {
                        // The lookup runs on every update, so a device that appears or vanishes is
                        // reflected by the next call.
                        GoveeDevice device = driver.GoveeDriver.GetDeviceById(ID);
                        if (device != null)
                        {
                            device.PowerOffAtExit = PowerOffAtExit;
                            Device = device;
                            IsConnected = true;
                            device.SetColors(colors.Select(i => i.Color));
                        }
                        else
                        {
                            Device = null;
                            IsConnected = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are logged and swallowed, so the task still completes and the
                        // next call can start a fresh one.
                        Logging.Current.Error(e);
                    }
                });
            }
        }
    }
}
