/*
 * Holds settings for a standard serial LED interface: a serial-number-picker switch, a custom
 * serial commands switch, an HSL brightness setting switch and its own DeviceDetection object.
 * Each setter returns early on an unchanged value, so notifications fire only on real changes.
 */
using LanleLio;
using HidSharp;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class LedsStandardSerialProtocol : HardwareInterfaceBase, ISerialNumberPicker
    {
        /// <summary>
        /// Off by default, so CanHaveMultipleInstances reports false until the picker is enabled.
        /// </summary>
        private bool _IsSerialNumberPickerEnabled = false;
        private bool _EnableCustomSerialsCommands;
        private bool _ShowHSLBrightnessSetting;

        public bool IsSerialNumberPickerEnabled
        {
            get => _IsSerialNumberPickerEnabled;
            set
            {
                if (_IsSerialNumberPickerEnabled == value) return;
                _IsSerialNumberPickerEnabled = value;
                RaisePropertyChanged(nameof(IsSerialNumberPickerEnabled));
            }
        }
        public bool EnableCustomSerialsCommands
        {
            get => _EnableCustomSerialsCommands;
            set
            {
                if (_EnableCustomSerialsCommands == value) return;
                _EnableCustomSerialsCommands = value;
                RaisePropertyChanged(nameof(EnableCustomSerialsCommands));
            }
        }
        public bool ShowHSLBrightnessSetting
        {
            get => _ShowHSLBrightnessSetting;
            set
            {
                if (_ShowHSLBrightnessSetting == value) return;
                _ShowHSLBrightnessSetting = value;
                RaisePropertyChanged(nameof(ShowHSLBrightnessSetting));
            }
        }

        public override bool CanHaveMultipleInstances()
        {
            return IsSerialNumberPickerEnabled;
        }

        /// <summary>
        /// Fixed for this class and excluded from JSON, so this property writes no interface type.
        /// </summary>
        [JsonIgnore]
        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.StandardSerial;
        public DeviceDetection DeviceDetection { get; } = new DeviceDetection();

    }
}
