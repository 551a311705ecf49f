using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using SerialDash;
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    /// <summary>
    /// Saved settings of the serial dash plugin (SerialDashPlugin.json). Changing the hardware
    /// side (devices enabled, single or multiple USB mode) raises HardwareChangedSettings, on which
    /// the plugin restarts its controllers.
    /// </summary>
    public class SerialDashPluginSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler HardwareChangedSettings;

        private RGBLedsDriver rgbLedsDriver;
        private RGBLedsDriver tm1638LedsDriver;
        private RGBMatrixDriver rgbMatrixDriver;

        // Hardware
        public bool DeviceEnabled { get; set; } = true;
        public bool MultipleUsbEnabled { get; set; }
        public ObservableCollection<PDashSettings> MultipleArduinoSettings { get; set; }
        public PDashSettings SingleArduinoSettings { get; set; }
        public SerialScanMode ScanMode { get; set; }
        public List<string> BlackList { get; set; } = new List<string>();
        public List<string> WhiteList { get; set; } = new List<string>();

        private SerialPortWrapperCollection whiteListCollection;

        /// <summary>
        /// The white-listed ports, split by whether the port is present now. Built from WhiteList on
        /// first read; setting null makes the next read build it again.
        /// </summary>
        [JsonIgnore]
        public SerialPortWrapperCollection WhiteListCollection
        {
            get
            {
                // Built once. Which ports are present is a snapshot of the first read and is not
                // updated until the property is set to null. Names compare case-insensitively, so
                // "com3" in WhiteList counts as present "COM3". Each entry lands in exactly one of
                // the connected and disconnected lists, and duplicate entries give duplicate
                // wrappers.
                if (whiteListCollection == null)
                {
                    var present = new HashSet<string>(TaltaZa.Serial.SerialPortDescriptionHelper.GetPortNames(), StringComparer.InvariantCultureIgnoreCase);
                    var ports = WhiteList.Select(i => new ACSerialDash.Core.SerialPortWrapper(i)).ToList();
                    whiteListCollection = new SerialPortWrapperCollection
                    {
                        SerialPorts = ports,
                        SerialPortsConnected = ports.Where(i => present.Contains(i.Name)).ToList(),
                        SerialPortsDisconnected = ports.Where(i => !present.Contains(i.Name)).ToList(),
                    };
                }
                return whiteListCollection;
            }
            set
            {
                whiteListCollection = value;
                // Raised on every set, including null and an unchanged value, so the bindings read
                // again and the list is rebuilt.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WhiteListCollection)));
            }
        }
        /// <summary>
        /// Three unless the saved file says otherwise.
        /// </summary>
        public int MaximumFailures { get; set; } = 3;

        // Older single-device settings, read once into SingleArduinoSettings
        public Rotation RGBMatrixRotation { get; set; }
        public bool DashReadButtons { get; set; }
        public int DashSerialSpeed { get; set; }
        public int LCDRefreshSpeed { get; set; }

        // Screens and display modules
        public ObservableCollection<TextScreen> Screens { get; set; } = new ObservableCollection<TextScreen>();
        public double AnnounceTime { get; set; }
        public ObservableCollection<int> ModuleLogicalMap { get; set; }
        public List<bool> ReversedScreens { get; set; } = new List<bool>();
        public ModulesSettings ModuleSettings { get; set; }

        // Gear matrix
        public string CustomFont { get; set; }
        public int MatrixRotations { get; set; }
        public int MatrixIntensity { get; set; }
        public bool MatrixRedlineBlink { get; set; }
        public bool MatrixClearOutOfGame { get; set; }
        public bool GearIndicatorBlinkingEnabled { get; set; }
        public bool EnableNerzhulGearIndicatorNativeSupport { get; set; }
        public bool EnableNerzhulGearIndicatorRedlineBlink { get; set; }

        // Tach
        public List<TachCalibrationPoint> TachCalibrationPoints { get; set; }
        public int TachCylinders { get; set; }
        /// <summary>
        /// Not saved, so it starts at 0 after each load.
        /// </summary>
        [JsonIgnore]
        public int TachTestingValue { get; set; }
        public bool TachUseFullRange { get; set; }
        public double TachStartRPMPercent { get; set; }
        public double TachMaxkRPM { get; set; }

        // Speedo
        [JsonIgnore]
        public TestMode SpeedoTestMode { get; set; }
        public double SpeedoMinValue { get; set; }
        public double SpeedoMaxValue { get; set; }
        public double SpeedoMinValueOutput { get; set; }
        public double SpeedoMaxValueOutput { get; set; }
        public bool DisableSpeedoOutputWhenUnderMinimum { get; set; }

        // Boost
        [JsonIgnore]
        public TestMode BoostTestMode { get; set; }
        public double BoostMaxValue { get; set; }
        public double BoostZeroOutput { get; set; }
        public double BoostMinValueOutput { get; set; }
        public double BoostMaxValueOutput { get; set; }
        public bool BoostUseFullRange { get; set; }

        // PWM gauges
        public PWMGaugeSettings FuelGaugeSettings { get; set; } = new PWMGaugeSettings();
        public PWMGaugeSettings TempGaugeSettings { get; set; } = new PWMGaugeSettings();
        public PWMGaugeSettings ConsGaugeSettings { get; set; } = new PWMGaugeSettings();

        /// <summary>
        /// The LED drivers keep their own settings files, loaded on first use.
        /// </summary>
        [JsonIgnore]
        public RGBLedsDriver RGBLedsDriver => rgbLedsDriver = rgbLedsDriver ?? new RGBLedsDriver("PluginsData\\Common\\ArduinoRGBLedsSettings.json");

        [JsonIgnore]
        public RGBLedsDriver TM1638LedsDriver => tm1638LedsDriver = tm1638LedsDriver ?? new RGBLedsDriver("PluginsData\\Common\\ArduinoTM1638LedsSettings.json");

        [JsonIgnore]
        public RGBMatrixDriver RGBMatrixDriver => rgbMatrixDriver = rgbMatrixDriver ?? new RGBMatrixDriver("PluginsData\\Common\\ArduinoRGBMatrixSettings.json");

        /// <summary>
        /// Raises HardwareChangedSettings with no payload; listeners read the settings again
        /// themselves.
        /// </summary>
        private void OnDeviceEnabledChanged()
        {
            HardwareChangedSettings?.Invoke(this, EventArgs.Empty);
        }

        private void OnMultipleUsbEnabledChanged()
        {
            HardwareChangedSettings?.Invoke(this, EventArgs.Empty);
        }
    }
}
