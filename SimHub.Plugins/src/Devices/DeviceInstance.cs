using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SerialDash;
using SimHub.Plugins.Devices.DeviceExtensions;

namespace SimHub.Plugins.Devices
{
    /// <summary>
    /// One device added in the devices plugin: its identity and names, its saved settings, its
    /// extensions, and the per-frame update that the plugin runs through StartUpdate.
    /// </summary>
    public abstract class DeviceInstance : INotifyPropertyChanged
    {
        private string customName;
        private string automaticName;
        private byte[] customPicture;
        private bool enabled = true;
        private bool suspendWhenMonitorIsOff = true;
        private bool suspended;
        private bool primaryDeviceMissing;
        private DeviceState? lastState;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by the plugin when this instance was rebuilt from its settings; gives the new instance.
        /// </summary>
        public event EventHandler<DeviceInstance> DeviceReloaded;

        public Guid InstanceId { get; set; } = Guid.NewGuid();

        public virtual DeviceDescriptor DeviceDescriptor { get; set; }

        public List<DeviceExtension> DeviceExtensions { get; } = new List<DeviceExtension>();

        public StandardDevicePreset LastStandardDevicePreset { get; set; }

        public bool ShowSecondaryName { get; set; } = true;

        public virtual string CustomName
        {
            get => customName;
            set { customName = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(MainDisplayName)); }
        }

        public virtual string AutomaticName
        {
            get => automaticName;
            set { automaticName = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(MainDisplayName)); }
        }

        /// <summary>
        /// The name given by the user, else the automatic one, else the descriptor's name.
        /// </summary>
        public string MainDisplayName =>
            !string.IsNullOrWhiteSpace(CustomName) ? CustomName : !string.IsNullOrWhiteSpace(AutomaticName) ? AutomaticName : DeviceDescriptor?.Name;

        public virtual byte[] CustomPicture
        {
            get => customPicture;
            set { customPicture = value; NotifyPropertyChanged(); }
        }

        public virtual BitmapImage Icon => null;

        public virtual bool Enabled
        {
            get => enabled;
            set { enabled = value; NotifyPropertyChanged(); }
        }

        public virtual bool SuspendWhenMonitorIsOff
        {
            get => suspendWhenMonitorIsOff;
            set { suspendWhenMonitorIsOff = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// True while the updates are held because the monitor is off.
        /// </summary>
        public virtual bool Suspended
        {
            get => suspended;
            protected set { suspended = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// True while frames reach the device: enabled and not held because the monitor is off.
        /// </summary>
        public bool ShouldBeRunning() => Enabled && !Suspended;

        /// <summary>
        /// A primary sub-device carries the connection that the other sub-devices of a composite rely on.
        /// </summary>
        public virtual bool IsPrimary => false;

        public bool PrimaryDeviceMissing
        {
            get => primaryDeviceMissing;
            set { primaryDeviceMissing = value; NotifyPropertyChanged(); }
        }

        public virtual bool IsConnected => GetDeviceState() == DeviceState.Connected;

        public virtual bool SettingsControlIsVisible => true;

        public virtual DeviceInstance RootInstance => this;

        public virtual object GetDeviceStatus() => GetDeviceState();

        public virtual IEnumerable<DeviceInstance> GetInstances()
        {
            yield return this;
        }

        public IEnumerable<T> GetInstances<T>() => GetInstances().OfType<T>();

        public virtual USBRequest GetDetectionDescriptor() => null;

        public virtual void Init(PluginManager pluginManager)
        {
            foreach (var extension in DeviceExtensions.Where(i => i != null))
            {
                extension.Init(pluginManager);
            }
        }

        public abstract void DataUpdate(PluginManager pluginManager, ref GameData data);

        public abstract void End();

        public abstract DeviceState GetDeviceState();

        public abstract IEnumerable<DynamicButtonAction> GetDynamicButtonActions();

        public abstract JToken GetSettings(bool forTemplate, bool forDefaultSettings);

        public virtual JToken GetSettings(bool forTemplate, bool forDefaultSettings, DeviceDefaultSettingsExportOptions defaultSettingsExportOptions)
            => GetSettings(forTemplate, forDefaultSettings);

        public abstract void SetSettings(JToken settings, bool isDefault);

        public abstract void LoadDefaultSettings();

        public abstract IEnumerable<DeviceSettingControl> GetSettingsControls();

        /// <summary>The editor the home page's devices widget opens for this device: its header and all its settings controls.</summary>
        public virtual System.Windows.Controls.Control WidgetPopupControlInstance => GetEditor(PluginManager.Instance?.GetPlugin<DevicesPlugin>()?.DevicesPluginSettings);

        /// <summary>
        /// The device's header (rename, delete, export, power and default settings, over the given plugin settings), then each
        /// settings control under its title (one a part for a composite device) and each extension's under its tab title.
        /// </summary>
        internal System.Windows.Controls.Control GetEditor(DevicesPluginSettings settings)
        {
            var panel = new System.Windows.Controls.StackPanel();
            panel.Children.Add(new UI.DeviceHeader { DeviceInstance = this, Settings = settings });
            foreach (var control in GetSettingsControls())
            {
                panel.Children.Add(new System.Windows.Controls.GroupBox { Header = control.Title, Content = control.Control });
            }
            foreach (var extension in DeviceExtensions.Where(i => i != null))
            {
                panel.Children.Add(new System.Windows.Controls.GroupBox { Header = extension.ExtentionTabTitle, Content = extension.CreateSettingControl() });
            }
            return new System.Windows.Controls.UserControl { Content = panel };
        }

        public virtual void DataFrameDone(PluginManager pluginManager)
        {
        }

        internal virtual void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e)
        {
        }

        /// <summary>
        /// One frame: nothing while disabled, held while the monitor is off (when asked), else the
        /// device then its extensions are updated; extensions hear of connection state changes.
        /// </summary>
        public void StartUpdate(PluginManager pluginManager, ref GameData data, bool monitorIsOff)
        {
            if (!Enabled)
            {
                Suspended = false;
                return;
            }

            Suspended = monitorIsOff && SuspendWhenMonitorIsOff;
            if (Suspended)
            {
                return;
            }

            DataUpdate(pluginManager, ref data);
            foreach (var extension in DeviceExtensions.Where(i => i != null))
            {
                extension.DataUpdate(pluginManager, ref data);
            }

            var state = GetDeviceState();
            if (state != lastState)
            {
                lastState = state;
                foreach (var extension in DeviceExtensions.Where(i => i != null))
                {
                    extension.ConnectionStatusChanged(state);
                }
            }
        }

        /// <summary>
        /// First step of the shutdown: no frame reaches the device any more.
        /// </summary>
        public void StartEnd()
        {
            Enabled = false;
        }

        public virtual void EndExtensions(PluginManager pluginManager)
        {
            foreach (var extension in DeviceExtensions.Where(i => i != null))
            {
                extension.End(pluginManager);
            }
        }

        /// <summary>
        /// Extension settings keyed by extension type name.
        /// </summary>
        public Dictionary<string, JToken> GetExtensionsSettings()
        {
            return DeviceExtensions.Where(i => i != null).ToDictionary(i => i.GetType().Name, i => i.GetSettings());
        }

        /// <summary>
        /// An extension with no saved entry loads its defaults.
        /// </summary>
        public void LoadExtensionsSettings(Dictionary<string, JToken> settings, bool updateSettingsProperties)
        {
            foreach (var extension in DeviceExtensions.Where(i => i != null))
            {
                if (settings != null && settings.TryGetValue(extension.GetType().Name, out var extensionSettings) && extensionSettings != null)
                    extension.SetSettings(extensionSettings, updateSettingsProperties);
                else
                    extension.LoadDefaultSettings();
            }
        }

        public void RaiseDeviceReloaded(DeviceInstance newInstance)
        {
            DeviceReloaded?.Invoke(this, newInstance);
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => NotifyPropertyChanged(propertyName);
    }
}
