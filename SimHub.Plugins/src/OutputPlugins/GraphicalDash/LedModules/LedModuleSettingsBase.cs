using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    /// <summary>
    /// The settings of a LED module, as its device (LedModuleDevice) and its driver (ILedDeviceManager.LedModuleSettings)
    /// hold them: counts, USB ids, flags, the driver binding, the telemetry LED profile (LedsDriver), colour managers and
    /// labels (see LedModuleSettings&lt;T&gt; and LedModuleSettings_Extensions).
    /// </summary>
    public class LedModuleSettings : INotifyPropertyChanged
    {
        private ILedDeviceManager deviceDriver;

        public LedModuleSettings(string filename, string buttonsFileName, string deviceName, Color[] defaultButtonsColor, int buttonsCount, int ledCount, int encodersCount, Color[] defaultEncodersColor, int? rawLedcount)
            : this(filename, buttonsFileName, deviceName, defaultButtonsColor, buttonsCount, ledCount, encodersCount, defaultEncodersColor, rawLedcount, false, null)
        {
        }

        public LedModuleSettings(string filename, string buttonsFileName, string deviceName, Color[] defaultButtonsColor, int buttonsCount, int ledCount, int encodersCount, Color[] defaultEncodersColor, int? rawLedcount, bool rgbMatrix, DataPlugins.RGBMatrixDriver.DeviceKind? rgbMatrixDeviceKind)
        {
            RGBMatrix = rgbMatrix;
            RGBMatrixDeviceKind = rgbMatrixDeviceKind;
            ButtonsColorManager = new DefaultColorManager { DefaultColors = defaultButtonsColor };
            EncodersColorManager = new DefaultColorManager { DefaultColors = defaultEncodersColor };
            DeviceName = deviceName;
            DefaultButtonsColor = defaultButtonsColor;
            DefaultEncodersColor = defaultEncodersColor;
            ButtonsCount = buttonsCount;
            Ledcount = ledCount;
            EncodersCount = encodersCount;
            RawLedcount = rawLedcount;
            ledsInSettings = filename == "-";
            buttonsInSettings = buttonsFileName == "-";
            // "-" keeps the LED profile in the device's settings (made by LoadDefaults or SetSettings); another name is the profile's own file.
            if (!string.IsNullOrEmpty(filename) && filename != "-")
            {
                LedsDriver = new RGBLedsDriver(filename);
                LedDriverInitialized();
            }
        }

        private readonly bool ledsInSettings;
        private readonly bool buttonsInSettings;

        /// <summary>
        /// The telemetry LED profile: it computes the LED colours from each game data update.
        /// </summary>
        public RGBLedsDriver LedsDriver { get; set; }

        /// <summary>
        /// Called once the LED profile is made.
        /// </summary>
        public virtual void LedDriverInitialized()
        {
        }

        /// <summary>
        /// Points the LED settings' built-in profiles at the folder of that name under DefaultSettingsRootDirectory
        /// (none while the module has no such directory).
        /// </summary>
        protected void SetBuiltInProfilePath(DataPlugins.RGBDriver.Settings.LedsSettings settings, string name, bool makeBuiltInAllowed)
        {
            settings.SetBuiltInProfilesPath(DefaultSettingsRootDirectory == null ? null : System.IO.Path.Combine(DefaultSettingsRootDirectory, name), makeBuiltInAllowed);
        }

        /// <summary>
        /// False while the module's device is disabled (LedModuleDevice keeps it in step).
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>The device that holds these settings (set by LedModuleDevice), null outside the devices plugin.</summary>
        public Devices.DeviceInstance ParentDevice { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private object extraSettings;

        /// <summary>
        /// The module's own settings (the type GetExtraSettings makes), saved with the module under "ExtraSettings".
        /// </summary>
        public object ExtraSettings
        {
            get => extraSettings ?? (extraSettings = GetExtraSettings());
            set => extraSettings = value;
        }

        public virtual object GetExtraSettings() => null;

        /// <summary>Editor of ExtraSettings, shown in the module's settings.</summary>
        public virtual Control GetExtraSectionEditor() => null;

        public virtual Control ExtraSettingsControl => ExtraSettingsControlFactory?.Invoke(this);

        public virtual Control ExtraSettingsControlBottom => ExtraSettingsControlBottomFactory?.Invoke(this);

        public string DeviceName { get; }
        public int Ledcount { get; set; }
        public int ButtonsCount { get; }
        public int EncodersCount { get; }
        public int? RawLedcount { get; }
        public Color[] DefaultButtonsColor { get; }
        public Color[] DefaultEncodersColor { get; }

        public int? VID { get; set; }
        public int? PID { get; set; }
        public bool EnableSerialNumbers { get; set; }
        public bool IsOEM { get; set; }
        public bool AllowRemap { get; set; }
        public bool ShowHSLSetting { get; set; }
        public bool ShowEncodersBrightness { get; set; }
        /// <summary>
        /// The module's global brightness: that of its LED profile (none without a LED driver).
        /// </summary>
        public BrightnessControl.DoubleBrightnessPreset GlobalBrightnessPreset => LedsDriver?.Settings?.CurrentProfile?.EffectiveGlobalBrightnessPreset;
        public string TopInformationMessage { get; set; }
        public LedSplit LedSplit { get; set; }
        public bool RGBMatrix { get; }
        public DataPlugins.RGBMatrixDriver.DeviceKind? RGBMatrixDeviceKind { get; }
        public int Initial8x8Rotation { get; set; }
        public bool EnableRGBMatrixRotation { get; set; } = true;
        public bool EnableBrightnessSection { get; set; } = true;
        public bool ShowConnectionStatus { get; set; } = true;
        public bool MakeBuiltInAllowed { get; set; }
        public string DefaultSettingsRootDirectory { get; set; }
        public string TelemetryLedsLabel { get; set; }
        public string ButtonsColorLabel { get; set; }
        public string EncodersColorLabel { get; set; }
        public DefaultColorManager ButtonsColorManager { get; }
        public DefaultColorManager EncodersColorManager { get; }
        public Func<LedModuleSettings, Control> ExtraSettingsControlFactory { get; set; }
        public Func<LedModuleSettings, Control> ExtraSettingsControlBottomFactory { get; set; }

        /// <summary>
        /// Called with these settings and the connecting driver each time the driver connects.
        /// </summary>
        public Action<LedModuleSettings, object> OnDeviceConnectCallBack { get; set; }

        /// <summary>
        /// OEM modules keep their settings locked until the user unlocks them.
        /// </summary>
        public bool LockOEMSettings { get; set; } = true;

        /// <summary>
        /// Set while the button colours are edited, so that the device shows them.
        /// </summary>
        public bool ForceButtonsLighting { get; set; }

        /// <summary>
        /// Serial numbers seen for this module's device (none when its driver can't pick by serial number).
        /// </summary>
        public IEnumerable<string> SerialNumbers => (DeviceDriver as ISerialNumberManager)?.GetKnownSerialNumbers() ?? new string[0];

        /// <summary>
        /// The device manager the states are sent to; its display and connect events reach the handlers below.
        /// </summary>
        public ILedDeviceManager DeviceDriver
        {
            get => deviceDriver;
            set
            {
                if (deviceDriver != null)
                {
                    deviceDriver.BeforeDisplay -= DeviceDriver_BeforeDisplay;
                    deviceDriver.OnConnect -= DeviceDriver_OnConnect;
                }
                deviceDriver = value;
                if (deviceDriver != null)
                {
                    deviceDriver.BeforeDisplay += DeviceDriver_BeforeDisplay;
                    deviceDriver.OnConnect += DeviceDriver_OnConnect;
                }
            }
        }

        protected virtual void DeviceDriver_BeforeDisplay(object sender, EventArgs e)
        {
        }

        protected virtual void DeviceDriver_OnConnect(object sender, EventArgs e)
        {
            OnDeviceConnectCallBack?.Invoke(this, sender);
        }

        public virtual void SerialPortCanBeScanned(object sender, SerialDash.SerialDashController.ScanArgs e)
        {
        }

        /// <summary>
        /// Telemetry LED colours; they come from the module's LED profile (RGB driver), none without one.
        /// </summary>
        protected virtual Color[] GetLedsState() => LedsDriver?.GetResult(null);

        /// <summary>
        /// Button colours: the module's default colours until a colour preset is chosen.
        /// </summary>
        protected virtual Color[] GetButtonsState() => ButtonsColorManager.ActivePreset?.CurrentColor ?? DefaultButtonsColor;

        protected virtual Color[] GetEncodersState() => DefaultEncodersColor;

        /// <summary>
        /// Sends the current state of the module to its driver.
        /// </summary>
        public void Display(bool forceRefresh)
        {
            DeviceDriver?.Display(GetLedsState, GetButtonsState, GetEncodersState, null, null, null, forceRefresh);
        }

        /// <summary>
        /// Saved settings of the module, one entry per part (the profiles add theirs).
        /// </summary>
        public virtual Dictionary<string, JToken> GetSettings(bool forTemplate)
        {
            var res = new Dictionary<string, JToken>();
            if (ExtraSettings != null)
            {
                res["ExtraSettings"] = JToken.FromObject(ExtraSettings);
            }
            if (ledsInSettings && LedsDriver != null)
            {
                res["leds"] = LedsDriver.GetSettingsJToken();
            }
            if (buttonsInSettings)
            {
                res["buttons"] = JToken.FromObject(ButtonsColorManager);
            }
            return res;
        }

        public virtual void SetSettings(Dictionary<string, JToken> res, bool isDefault)
        {
            var fresh = GetExtraSettings();
            ExtraSettings = fresh != null && res.TryGetValue("ExtraSettings", out var saved) && saved != null ? saved.ToObject(fresh.GetType()) : fresh;
            if (ledsInSettings)
            {
                SetLedsSettings(res.TryGetValue("leds", out var leds) ? leds?.ToObject<DataPlugins.RGBDriver.Settings.LedsSettings>() : null);
            }
            if (buttonsInSettings && res.TryGetValue("buttons", out var buttons) && buttons != null)
            {
                ButtonsColorManager.ClearPresets();
                Newtonsoft.Json.JsonConvert.PopulateObject(buttons.ToString(), ButtonsColorManager);
            }
        }

        public virtual void LoadDefaults()
        {
            if (ledsInSettings)
            {
                SetLedsSettings(null);
            }
        }

        /// <summary>
        /// Makes the LED profile kept in the device's settings (defaults when none), computed while the module is enabled.
        /// </summary>
        private void SetLedsSettings(DataPlugins.RGBDriver.Settings.LedsSettings settings)
        {
            LedsDriver?.Dispose();
            LedsDriver = new RGBLedsDriver(settings, true, null);
            LedsDriver.SetEnabledCallback(() => IsEnabled);
            LedDriverInitialized();
        }
    }
}
