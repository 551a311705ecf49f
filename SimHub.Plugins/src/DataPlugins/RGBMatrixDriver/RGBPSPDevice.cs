/*
 * Drives a switch panel's RGB LEDs: an RGBMatrixDriver set up for DeviceKind.PSP renders the image
 * and raises LedsUpdated, and the handler pushes its first 20 pixels to a ProSwitchPanelManager as
 * a 5 by 4 grid. DataUpdate owns the manager's lifetime, starting it while enabled, recreating it
 * when the requested serial changes and disposing it when disabled or at End. The driver is built
 * only in LoadDefaultSettings or SetSettings, so one of them must run before the other members use
 * it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using GameReaderCommon;

using Newtonsoft.Json.Linq;

using ProSwitchPanelSDK;

using SimHub.Plugins.Devices;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    internal class RGBPSPDevice : DeviceInstance
    {
        private RGBMatrixDriver ledsDriver;
        private ProSwitchPanelManager PSPManager;

        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            if (this.Enabled)
            {
                // A changed requested serial drops the current manager so the block below opens
                // the newly chosen device.
                if (PSPManager != null && PSPManager.RequestedDeviceSerialNumber != this.ledsDriver.Settings.RequestedDeviceId)
                {
                    PSPManager?.Dispose();
                    PSPManager = null;
                }

                if (PSPManager == null)
                {
                    PSPManager = new ProSwitchPanelManager(ledsDriver.Settings.RequestedDeviceId).WithButtonPressedAnimation();

                    PSPManager.Start();
                }

                // While enabled but not meant to run, all 20 LEDs are blanked on each update and
                // the manager stays open.
                if (!this.ShouldBeRunning())
                {
                    for (int ledIndex = 0; ledIndex < 20; ledIndex++)
                        PSPManager.SetColor(ledIndex, Color.Black, 20);
                    return;
                }
            }
            else if (!this.Enabled)
            {
                // Disabling releases the device; the next enabled update reopens it.
                PSPManager?.Dispose();
                PSPManager = null;
                return;
            }
        }
        public override void End()
        {
            PSPManager?.Dispose();
            PSPManager = null;
        }
        /// <summary>
        /// Having no manager reports Scanning, the same as a manager that is not connected.
        /// </summary>
        public override DeviceState GetDeviceState() =>
            (PSPManager?.IsConnected ?? false) ? DeviceState.Connected : DeviceState.Scanning;
        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        /// <summary>
        /// Driver settings are nested under the RGBMatrixDriverSettings field, the shape
        /// SetSettings reads back.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            return JToken.FromObject(new DriverSettings() { RGBMatrixDriverSettings = this.ledsDriver.GetSettingsJToken() });
        }
        private class DriverSettings
        {
            public JToken RGBMatrixDriverSettings;
        }
        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(this.ledsDriver.SettingsControl, 0, "LEDs", DeviceSettingControlKind.None);
        }
        public override void LoadDefaultSettings()
        {
            this.ledsDriver = new RGBMatrixDriver(null, DeviceKind.PSP, false);
            this.ledsDriver.SetEnabledCallback(() => this.ShouldBeRunning());
            this.ledsDriver.LedsUpdated += this.LedsDriver_LedsUpdated;
            this.ledsDriver.Settings.AvailableDevicesDelegate = ProSwitchPanelManager.GetSerialNumbers;
        }
        /// <summary>
        /// Replaces the driver with one built from the saved settings, wired the same way as in
        /// LoadDefaultSettings.
        /// </summary>
        public override void SetSettings(JToken settings, bool isDefault)
        {
            var driverSettings = settings.ToObject<DriverSettings>();
            this.ledsDriver = new RGBMatrixDriver(driverSettings.RGBMatrixDriverSettings, DeviceKind.PSP,false);

            this.ledsDriver.SetEnabledCallback(() => this.ShouldBeRunning());
            this.ledsDriver.LedsUpdated += this.LedsDriver_LedsUpdated;
            this.ledsDriver.Settings.AvailableDevicesDelegate = ProSwitchPanelManager.GetSerialNumbers;
        }

        private void LedsDriver_LedsUpdated(object sender, object e)
        {
            if (!ShouldBeRunning())
                return;
            // Reads the field once so the null check and the transaction use the same manager.
            var pspManager = this.PSPManager;
            if (pspManager == null)
                return;
            // Pixels come row-major from the unrotated result at index 0; any LED index past the
            // list's end gets black.
            var colors = this.ledsDriver.GetResult(0, Rotation.Normal).Take(64).ToList();
            pspManager.WithLedTransaction(() =>
            {
                for (int row = 0; row < 5; row++)
                {
                    for (int col = 0; col < 4; col++)
                    {
                        int ledIndex = row * 4 + col;
                        pspManager.SetColor(row * 4 + col, ledIndex < colors.Count ? colors[ledIndex] : Color.FromArgb(0, 0, 0), 20);
                    }
                }
            });
        }
    }
}
