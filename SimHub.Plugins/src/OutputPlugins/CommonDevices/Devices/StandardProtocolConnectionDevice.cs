/*
 * Represents the connection part of a composite USB device that speaks a shared protocol. It holds
 * a manager that owns the actual link and a settings object that the UI binds to. The constructor
 * stores the VID/PID pair and pushes the first configuration into the manager. After that, each
 * DataUpdate either closes the link when disabled, or reconfigures, makes sure the link is
 * connected, and copies status, serial number, firmware version and known serial numbers back into
 * Settings. ConfigureManager applies the requested serial number and closes the link whenever that
 * target changes, so the next connect picks the new device.
 */
using LanleLio;
using LanleLio.Interfaces;
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SerialDash;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.CommonDevices.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class StandardProtocolConnectionDevice : CompositableDeviceInstance, IHardwareIdProvider
    {
        private readonly int vid;
        private readonly int pid;
        /// <summary>
        /// Set from the generateDeviceForOtherFeatures argument; when true, empty frames are sent
        /// so the link opens even if no display feature drives the manager.
        /// </summary>
        private readonly bool connectWithoutDisplayOwner;
        /// <summary>
        /// Last target handed to the manager by ConfigureManager, compared ordinally to detect a
        /// change; it starts null, so a first call with no target closes nothing.
        /// </summary>
        private string lastRequestedSerialNumber;
        public StandardProtocolConnectionSettings Settings { get; } = new StandardProtocolConnectionSettings();
        public StandardProtocolConnectionDevice(ILedDeviceManager manager, int vid, int pid, bool enableSerialNumbers, bool generateDeviceForOtherFeatures = false)
        {
            Manager = manager;
            this.vid = vid;
            this.pid = pid;
            this.connectWithoutDisplayOwner = generateDeviceForOtherFeatures;
            // EnableSerialNumbers comes only from this argument because it is not persisted, and
            // it must be set before ConfigureManager runs so the first target is computed
            // correctly.
            Settings.EnableSerialNumbers = enableSerialNumbers;
            ConfigureManager();
        }
        public ILedDeviceManager Manager { get; }
        public override string CompositeLabel => "Connection";
        public override string CompositeCode => "Connection";
        public override bool IsPrimary => true;
        public override bool IsConnected => Manager?.IsConnected() ?? false;
        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                // Guard so that assigning the same value again does not close the link a second
                // time.
                if (base.Enabled == value) return;
                base.Enabled = value;
                if (!value)
                {
                    Manager?.Close();
                    Settings.IsConnected = false;
                    Settings.ConnectedSerialNumber = null;
                    Settings.ConnectedFirmwareVersion = null;
                }
            }
        }
        public StandardProtocolDriver GetDriverInstance() => GetRawDriverInstance() as StandardProtocolDriver;
        public object GetRawDriverInstance() => Manager?.GetDriverInstance();
        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // Runs on every tick while disabled, so the link stays closed and the status fields
            // stay cleared.
            if (!Enabled)
            {
                Manager?.Close();
                Settings.IsConnected = false;
                Settings.ConnectedSerialNumber = null;
                Settings.ConnectedFirmwareVersion = null;
                return;
            }
            // Reapplied every tick; this is cheap when the requested serial is unchanged, because
            // the manager is then not closed.
            ConfigureManager();
            EnsureManagerConnected();
            if (connectWithoutDisplayOwner && Manager is IConnectableLedDeviceManager)
            {
                Manager.Display(() => new Color[0], () => new Color[0], () => new Color[0], () => new Color[0], () => new Color[0], () => new Color[0], false, null, 1d, 1d, 1d, 1d);
            }
            // Status is read after the connect attempt so the UI sees this tick's result; serial
            // and firmware are only queried while connected and are reset to null otherwise.
            Settings.IsConnected = Manager?.IsConnected() ?? false;
            Settings.ConnectedSerialNumber = Settings.IsConnected ? Manager.GetSerialNumber() : null;
            Settings.ConnectedFirmwareVersion = Settings.IsConnected ? Manager.GetFirmwareVersion() : null;
            Settings.SerialNumbers = (Manager as ISerialNumberManager)?.GetKnownSerialNumbers() ?? Enumerable.Empty<string>();
        }
        /// <summary>
        /// Closes the link on shutdown; the status fields in Settings are not cleared here.
        /// </summary>
        public override void End() => Manager?.Close();
        private void EnsureManagerConnected()
        {
            // Managers that can connect on their own are asked to do so. Other managers get an
            // empty frame here only when there is no display owner, so it is never sent twice.
            if (Manager is IConnectableLedDeviceManager connectable)
            {
                connectable.EnsureConnected();
                return;
            }
            if (connectWithoutDisplayOwner)
            {
                Manager.Display(() => new Color[0], () => new Color[0], () => new Color[0], () => new Color[0], () => new Color[0], () => new Color[0], false, null, 1d, 1d, 1d, 1d);
            }
        }
        /// <summary>
        /// Disabled takes precedence; an enabled device that is not connected reports Scanning,
        /// including when Manager is null.
        /// </summary>
        public override DeviceState GetDeviceState() => !Enabled ? DeviceState.Disabled : (!(Manager?.IsConnected() ?? false) ? DeviceState.Scanning : DeviceState.Connected);
        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions() { yield break; }
        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(new StandardProtocolConnectionSettingsUI { Settings = Settings }, 0, CompositeLabel, DeviceSettingControlKind.Connection, false);
        }
        /// <summary>
        /// Properties marked JsonIgnore in the settings class are left out, so only the
        /// serial-selection choices are saved.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => JToken.FromObject(Settings);
        public override void SetSettings(JToken settings, bool isDefault)
        {
            // Only the two persisted fields are copied into the existing Settings instance,
            // keeping the object the UI is bound to; a null token leaves them unchanged but still
            // reconfigures.
            var converted = settings?.ToObject<StandardProtocolConnectionSettings>();
            if (converted != null)
            {
                Settings.ConnectToSpecificDeviceSerial = converted.ConnectToSpecificDeviceSerial;
                Settings.RequestedSerialNumber = converted.RequestedSerialNumber;
            }
            ConfigureManager();
        }
        public override void LoadDefaultSettings() => ConfigureManager();
        public override USBRequest GetDetectionDescriptor() => new USBRequest(vid, pid, false);
        internal override void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e)
        {
            var spd = e.SerialPortDescription;
            // Only ports whose description matches this device's VID and PID are claimed; others
            // are left for other scanners.
            if (spd == null || spd.iPID != pid || spd.iVID != vid) return;
            // Prefers the root device's display name and falls back to the descriptor name for the
            // busy reason.
            e.BusyReason = RootInstance?.MainDisplayName ?? DeviceDescriptor?.Name;
            e.PortIsBusy = true;
        }
        public string GetConnectedHardwareId() => GetDriverInstance()?.GetConnectedHardwareId();
        private void ConfigureManager()
        {
            if (Manager is StandardProtocolManager standard)
            {
                standard.SetVIDPID(vid, pid);
            }
            // The target is used only when serial support and the specific-device option are both
            // on; otherwise null asks for no particular device. Example: enabled, specific on,
            // requested "A" gives "A"; turning specific off gives null, which differs from "A" and
            // closes the link.
            var requestedSerialNumber = Settings.EnableSerialNumbers && Settings.ConnectToSpecificDeviceSerial ? Settings.RequestedSerialNumber : null;
            if (!string.Equals(lastRequestedSerialNumber, requestedSerialNumber, System.StringComparison.Ordinal))
            {
                lastRequestedSerialNumber = requestedSerialNumber;
                Manager.Close();
            }
            (Manager as ISerialNumberManager)?.SetRequestedSerialNumber(requestedSerialNumber);
            // Refreshed here as well as in DataUpdate so the list is available right after
            // construction or a settings load.
            Settings.SerialNumbers = (Manager as ISerialNumberManager)?.GetKnownSerialNumbers() ?? Enumerable.Empty<string>();
        }
    }
}
